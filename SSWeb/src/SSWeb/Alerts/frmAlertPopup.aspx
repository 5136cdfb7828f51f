<%@ Page Language="C#" Inherits="SSWeb.Alerts.frmAlertPopup" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="tabSystem" runat="server" PageViewID="SystemTab" Text="@System" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:Timer ID="tmrRefresh" runat="server" Interval="60000" />
	<evbedex:HyperContextMenu ID="HyperContextMenuUser" runat="server" />
	<evbedex:HyperContextMenu ID="HyperContextMenuDomain" runat="server" />
	<evbedex:HyperContextMenu ID="HyperContextMenuSystem" runat="server" />
	<telerik:RadMultiPage ID="MP1" runat="server">
		<telerik:PageView ID="SystemTab" runat="server">
			<asp:UpdatePanel ID="Up3" runat="server">
				<ContentTemplate>
					<hc:HyperGrid ID="HyperGridSystem" runat="server" CssClass="HyperGrid" />
					<asp:LinkButton ID="lnkItemSelectedSystem" runat="server" style="display: none" />
				</ContentTemplate>
			</asp:UpdatePanel>
			<asp:UpdatePanel ID="UpdatePanel3" runat="server">
				<ContentTemplate>
					<div class="PreviewPane"><asp:Label ID="lblInfoSystem" runat="server" /></div>
				</ContentTemplate>
			</asp:UpdatePanel>
		</telerik:PageView>
	</telerik:RadMultiPage>
</asp:Content>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel4" runat="server">
		<ContentTemplate>
			<table>
				<tr>
					<td><evbedex:ButtonBarIcon ID="btnDismiss" runat="server" ResourceIDGlobal="@Dismiss" /></td>
					<td><evbedex:ButtonBarIcon ID="btnDismissAll" runat="server" ResourceIDGlobal="@DismissAll" /></td>
					<td><evbedex:ButtonBarIcon ID="btnSnooze" runat="server" ResourceIDGlobal="@Snooze" /></td>
					<td><asp:DropDownList ID="ddSnooze" runat="server" /></td>
					<td><evbedex:GlobalizedCheckbox ID="chkShowSnooze" runat="server" ResourceIDGlobal="@ShowSnoozed" AutoPostBack="true" /></td>
				</tr>
			</table>
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnClose" runat="server" ResourceIDGlobal="@Close" ClientSideScriptOnClick="ClosePopup()" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The grid calls this with the clicked row (already kept in its selection field): the
		// preview of that reminder is asked for.
		function ItemSelectedSystem(url, row)
		{
			<%= ClientScript.GetPostBackEventReference(lnkItemSelectedSystem, "") %>;
		}
		function ClosePopup() { window.close(); }
		function PlaySound(url) { try { new Audio(url).play(); } catch (e) { } }
	</script>
</asp:Content>
