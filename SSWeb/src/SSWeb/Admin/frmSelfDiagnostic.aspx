<%@ Page Language="C#" Inherits="SSWeb.Admin.frmSelfDiagnostic" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<p><img id="picAbout" runat="server" alt="" /></p>
	<asp:Label ID="Results" runat="server" />
</asp:Content>
