<%@ Page Language="C#" Inherits="SSWeb.Admin.Popups.frmFtpFileBrowser" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel1" runat="server">
		<ContentTemplate>
			<telerik:RadTreeView ID="tvFtpFileBrowser" runat="server" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnOK" runat="server" ResourceIDGlobal="@OK" ClientSideScriptOnClick="FolderOK()" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="GetRadWindow().Close()" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The selected folder (a file gives its folder) goes back to the page that opened the browser.
		function FolderOK()
		{
			var node = window['<%= tvFtpFileBrowser.ClientID %>'].SelectedNode;
			var wnd = GetRadWindow();
			// The node's value is HTML-encoded on the server; the page gets the plain path.
			var path = document.createElement('textarea');
			if (node)
			{
				path.innerHTML = node.Value;
				wnd.BrowserWindow.FolderPicked(path.value);
			}
			wnd.Close();
		}
	</script>
</asp:Content>
