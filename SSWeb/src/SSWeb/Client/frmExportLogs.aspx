<%@ Page Language="C#" Inherits="SSWeb.Client.frmExportLogs" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<asp:UpdatePanel ID="pnlButtonBarUpdate" runat="server">
		<ContentTemplate>
			<evbedex:ButtonBarIcon ID="btnExport" runat="server" ResourceIDGlobal="@Export" />
			<evbedex:ButtonBarIcon ID="btnStopExport" runat="server" ResourceIDGlobal="@StopExport" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="pnlUpdate" runat="server">
		<ContentTemplate>
			<asp:Timer ID="tmrRefreshPage" runat="server" Interval="3000" />
			<table class="FormTable">
				<tr id="trDownloadLink" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel5" runat="server" ResourceIDPage="DownloadLink" /></td><td><asp:Label ID="lblDownloadLink" runat="server" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDPage="StartDate" /></td><td><telerik:RadDatePicker ID="radStartDate" runat="server" /><asp:Label ID="lblStartDate" runat="server" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDPage="EndDate" /></td><td><telerik:RadDatePicker ID="radEndDate" runat="server" /><asp:Label ID="lblEndDate" runat="server" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel3" runat="server" ResourceIDPage="LogType" /></td><td><asp:DropDownList ID="lstLogType" runat="server" /><asp:Label ID="lblLogType" runat="server" /></td></tr>
				<tr id="trStatus" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel4" runat="server" ResourceIDPage="Status" /></td><td><asp:Label ID="lblStatus" runat="server" /></td></tr>
			</table>
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
