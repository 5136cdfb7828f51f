<%@ Page Language="C#" Inherits="SSWeb.Admin.frmMoveSite" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@MoveSite" />
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<table>
		<tr>
			<td><evbedex:GlobalizedLabel ID="lblSiteId2" runat="server" ResourceIDGlobal="@SiteId" /></td>
			<td><asp:Label ID="lblSiteID" runat="server" /></td>
		</tr>
		<tr>
			<td><evbedex:GlobalizedLabel ID="lblSiteName2" runat="server" ResourceIDGlobal="@SiteName" /></td>
			<td><asp:Label ID="lblSiteName" runat="server" /></td>
		</tr>
		<tr>
			<td><evbedex:GlobalizedLabel ID="Label2" runat="server" ResourceIDPage="CurrentServer" /></td>
			<td><asp:Label ID="lblServerCurrent" runat="server" /></td>
		</tr>
		<tr>
			<td><evbedex:GlobalizedLabel ID="Label4" runat="server" ResourceIDPage="DestinationServer" /></td>
			<td><asp:DropDownList ID="lstDestinationServer" runat="server" /></td>
		</tr>
		<tr>
			<td><evbedex:GlobalizedLabel ID="Label5" runat="server" ResourceIDPage="SmarterLogPath" /></td>
			<td><asp:TextBox ID="SmarterLogPath" runat="server" /></td>
		</tr>
		<tr>
			<td><evbedex:GlobalizedLabel ID="Label6" runat="server" ResourceIDPage="LogPath" /></td>
			<td><asp:TextBox ID="LogPath" runat="server" /></td>
		</tr>
		<tr>
			<td><evbedex:GlobalizedLabel ID="Label7" runat="server" ResourceIDPage="LogExportPath" /></td>
			<td><asp:TextBox ID="LogExportPath" runat="server" /></td>
		</tr>
		<tr>
			<td><evbedex:GlobalizedLabel ID="Label8" runat="server" ResourceIDPage="LogExportURL" /></td>
			<td><asp:TextBox ID="LogExportURL" runat="server" /></td>
		</tr>
	</table>
</asp:Content>
