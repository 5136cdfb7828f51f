<%@ Page Language="C#" Inherits="SSWeb.Client.Popups.frmExportReport" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnExport" runat="server" ResourceIDGlobal="@Export" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="window.close(); return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<table class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel2" runat="server" ResourceIDPage="ExportType" /></td><td><asp:DropDownList ID="lstExport" runat="server" /></td></tr>
	</table>
</asp:Content>
