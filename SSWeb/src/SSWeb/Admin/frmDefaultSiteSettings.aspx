<%@ Page Language="C#" Inherits="SSWeb.Admin.frmDefaultSiteSettings" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@Tab_Options" />
		<telerik:Tab ID="Tab2" runat="server" Text="@Tab_AutoDeletion" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<telerik:RadMultiPage ID="MP1" runat="server">
		<telerik:PageView ID="pvOptions" runat="server">
			<asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
				<table id="tblAdministraativeEmails" runat="server" class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="lblSmarterLogDirectory" runat="server" ResourceIDPage="SmarterLogDirectory" /></td><td><asp:TextBox ID="txtDefaultSmarterLogDirText" runat="server" Columns="50" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblTimeZone" runat="server" ResourceIDPage="TimeZone" /></td><td><asp:DropDownList ID="lstTimeZone" runat="server" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
			<%-- Outside the update panel and table: Mono indents a text area's content by the nesting depth, and the tabs would be posted back. --%>
			<div class="FormRow"><evbedex:GlobalizedLabel ID="lblDefaultDocuments" runat="server" ResourceIDPage="DefaultDocuments" /><br /><asp:TextBox ID="txtDefaultDocument" runat="server" TextMode="MultiLine" Rows="5" Columns="40" /></div>
		</telerik:PageView>
		<telerik:PageView ID="pvAutoDeletion" runat="server">
			<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
				<table id="tblOptions" runat="server" class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="lblSmarterLogs" runat="server" ResourceIDPage="SmarterLogs" /></td><td><asp:DropDownList ID="lstMonthsToKeepSmStats" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblOriginalLogs" runat="server" ResourceIDPage="OriginalLogs" /></td><td><asp:DropDownList ID="lstDefaultLogFileDays" runat="server" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
	</telerik:RadMultiPage>
</asp:Content>
