<%@ Page Language="C#" Inherits="SSWeb.Admin.Defaults.frmServerPropagation" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@Importing" />
		<telerik:Tab ID="Tab2" runat="server" Text="@Processing" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
		<telerik:RadMultiPage ID="MP1" runat="server">
			<telerik:PageView ID="pvImporting" runat="server">
				<table id="tblProcessing" runat="server" class="FormTable">
					<tr><td><asp:CheckBox ID="chkCompressionLevel" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkIdleTimeLoops" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkImportTimeDay" runat="server" /></td></tr>
				</table>
			</telerik:PageView>
			<telerik:PageView ID="pvProcessing" runat="server">
				<table id="tblImporting" runat="server" class="FormTable">
					<tr><td><asp:CheckBox ID="chkSessionTimeout" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkMaxSessions" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkReaderTimeSlice" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkReaderThreads" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkBasePrioritys" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkRowsBeforeSleep" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkRowSleepTime" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkDebugLevel" runat="server" /></td></tr>
				</table>
			</telerik:PageView>
		</telerik:RadMultiPage>
	</ContentTemplate></asp:UpdatePanel>
</asp:Content>
