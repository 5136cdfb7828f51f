<%@ Page Language="C#" Inherits="SSWeb.Client.frmImportSettings" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<table>
		<tr>
			<td><evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" /></td>
			<td><evbedex:ButtonBarIcon ID="btnReprocess" runat="server" ResourceIDGlobal="@Nav_Reprocess" ClientSideScriptOnClick="OpenReprocess()" /></td>
			<td><evbedex:ButtonBarIcon ID="btnAdd" runat="server" ResourceIDGlobal="@Add" /></td>
			<td><evbedex:ButtonBarIcon ID="btnEdit" runat="server" ResourceIDGlobal="@Edit" /></td>
			<td><evbedex:ButtonBarDeleteIcon ID="btnDelete" runat="server" HyperGridControl="HyperGrid1" /></td>
		</tr>
	</table>
	<asp:Button ID="btnReprocessDummy" runat="server" style="display: none" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="tabEditCustomReport" runat="server" Text="@TabGeneral" />
		<telerik:Tab ID="tabIgnoreItems" runat="server" Text="@TabQueryStrings" />
		<telerik:Tab ID="tabEditReportItems" runat="server" Text="@TabExclusions" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<%-- Outside update panels and server tables: Mono indents a text area's content by the nesting depth, and the tabs would be posted back. --%>
			<telerik:RadMultiPage ID="MP1" runat="server">
				<telerik:PageView ID="PV1" runat="server">
					<table class="FormTable">
						<tr><td><evbedex:GlobalizedLabel ID="lblTZ" runat="server" ResourceIDPage="TimeZone" /></td><td><asp:DropDownList ID="lstTimeZone" runat="server" /></td></tr>
					</table>
				</telerik:PageView>
				<telerik:PageView ID="PV3" runat="server">
					<table class="FormTable">
						<tr><td><evbedex:GlobalizedLabel ID="lblQueryString" runat="server" ResourceIDPage="QueryStringItemsToIgnore" /></td><td><asp:TextBox ID="txtQueryStringItemsToIgnore" runat="server" TextMode="MultiLine" Rows="4" /></td></tr>
						<tr><td></td><td><evbedex:GlobalizedLabel ID="lbltxtQueryStringItemsToIgnoreDetails" runat="server" ResourceIDPage="QueryStringItemsToIgnoreDetails" /></td></tr>
						<tr><td></td><td><asp:CheckBox ID="chkStripURL" runat="server" /></td></tr>
					</table>
				</telerik:PageView>
				<telerik:PageView ID="PV2" runat="server">
					<asp:UpdatePanel ID="pnlUpdate" runat="server"><ContentTemplate>
					<evbedex:HyperContextMenu ID="HyperContextMenu1" runat="server" />
					<hc:HyperGrid ID="HyperGrid1" runat="server" CssClass="HyperGrid" />
					</ContentTemplate></asp:UpdatePanel>
				</telerik:PageView>
			</telerik:RadMultiPage>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The reprocess popup (Client/Popups/Reprocess.aspx) calls ReprocessDone when it is confirmed.
		function OpenReprocess()
		{
			var w = window.open('<%= ResolveUrl("~/Client/Popups/Reprocess.aspx") %>', 'Reprocess', 'width=450,height=250,resizable=no,scrollbars=no');
			if (w) w.focus();
		}
		function ReprocessDone()
		{
			<%= ReprocessPostbackScript %>;
		}
	</script>
</asp:Content>
