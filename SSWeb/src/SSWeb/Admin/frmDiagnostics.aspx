<%@ Page Language="C#" Inherits="SSWeb.Admin.frmDiagnostics" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnStartCheck" runat="server" ResourceIDGlobal="@StartCheck" />
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnBack" runat="server" ResourceIDGlobal="@Back" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<table>
		<tr>
			<td><evbedex:GlobalizedLabel ID="GLOBALIZEDLABEL4" runat="server" ResourceIDGlobal="@SiteId" /></td>
			<td><asp:Label ID="lblSiteID" runat="server" /></td>
		</tr>
		<tr>
			<td><evbedex:GlobalizedLabel ID="GLOBALIZEDLABEL5" runat="server" ResourceIDGlobal="@SiteName" /></td>
			<td><asp:Label ID="lblSiteName" runat="server" /></td>
		</tr>
		<tr>
			<td></td>
			<td>
				<asp:CheckBox ID="chkXML" runat="server" Checked="true" /><br />
				<asp:CheckBox ID="chkSiteHistory" runat="server" Checked="true" /><br />
				<asp:CheckBox ID="chkZipFiles" runat="server" Checked="true" />
			</td>
		</tr>
	</table>
	<asp:UpdatePanel ID="updatePnl" runat="server">
		<ContentTemplate>
			<asp:Timer ID="Timer1" runat="server" Interval="1000" Enabled="false" OnTick="Timer1_Tick" />
			<evbedex:WarningMessage ID="lblMessage" runat="server" />
			<asp:TextBox ID="txtResults" runat="server" TextMode="MultiLine" Rows="15" Columns="100" ReadOnly="true" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
