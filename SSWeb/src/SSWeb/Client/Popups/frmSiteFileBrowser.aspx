<%@ Page Language="C#" Inherits="SSWeb.Client.Popups.frmSiteFileBrowser" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnOK" runat="server" ResourceIDGlobal="@OK" ClientSideScriptOnClick="return PickFile();" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="window.close(); return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel1" runat="server">
		<ContentTemplate>
			<telerik:RadTreeView ID="tvSiteBrowser" runat="server" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The selected node's value (a file's path) goes into the opener's file field.
		function PickFile()
		{
			var node = window['<%= tvSiteBrowser.ClientID %>'] ? window['<%= tvSiteBrowser.ClientID %>'].SelectedNode : null;
			var value = node ? node.Value : '';
			try { if (opener && opener.SetInteractiveFile && value) opener.SetInteractiveFile(value); } catch (e) { }
			window.close();
			return false;
		}
	</script>
</asp:Content>
