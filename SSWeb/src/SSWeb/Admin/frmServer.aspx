<%@ Page Language="C#" Inherits="SSWeb.Admin.frmServer" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ImportingServerFields" Src="~/UserControls/ServerSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="ProcServerFields" Src="~/UserControls/ProcServerFields.ascx" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" NavigateURL="frmServers.aspx" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@TabServerOptions" />
		<telerik:Tab ID="Tab2" runat="server" Text="@TabImporting" />
		<telerik:Tab ID="Tab3" runat="server" Text="@TabProcessing" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel1" runat="server">
		<ContentTemplate>
			<telerik:RadMultiPage ID="MP1" runat="server">
				<telerik:PageView ID="pvOptions" runat="server">
					<table id="tblContent" runat="server" class="FieldTable">
						<tr>
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDPage="ServerID" /></td>
							<td><asp:Label ID="lblServerId" runat="server" /><asp:TextBox ID="txtServerId" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblServer" runat="server" ResourceIDPage="ServerName" /></td>
							<td><asp:TextBox ID="txtServerName" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblServerIP" runat="server" ResourceIDPage="ServerIP" /></td>
							<td><asp:TextBox ID="txtServerIp" runat="server" /></td>
						</tr>
					</table>
				</telerik:PageView>
				<telerik:PageView ID="pvImporting" runat="server">
					<uc:ImportingServerFields ID="ImportingServerFields1" runat="server" />
				</telerik:PageView>
				<telerik:PageView ID="pvProcessing" runat="server">
					<uc:ProcServerFields ID="ProcServerFields1" runat="server" />
				</telerik:PageView>
			</telerik:RadMultiPage>
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
