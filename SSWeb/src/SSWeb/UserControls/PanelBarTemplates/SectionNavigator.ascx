<%@ Control Language="C#" Inherits="SSWeb.UserControls.PanelBarTemplates.SectionNavigator" AutoEventWireup="true" %>
<telerik:RadTreeView ID="Nav" runat="server" />
