<%@ Control Language="C#" Inherits="SSWeb.UserControls.PanelBarTemplates.ReportOptions" AutoEventWireup="false" %>
