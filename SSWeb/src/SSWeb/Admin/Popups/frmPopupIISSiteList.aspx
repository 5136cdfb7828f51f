<%@ Page Language="C#" Inherits="SSWeb.Admin.Popups.frmPopupIISSiteList" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel1" runat="server">
		<ContentTemplate>
			<asp:ListBox ID="lstSites" runat="server" Rows="12" style="width:100%" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnOK" runat="server" ResourceIDGlobal="@OK" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="frmPopupIISSiteList_Cancel()" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The chosen site's settings go back to the site page, which applies them.
		function frmPopupIISSIteList_OK(settings)
		{
			var wnd = GetRadWindow();
			wnd.BrowserWindow.IISSitePicked(settings);
			wnd.Close();
		}
		function frmPopupIISSiteList_Cancel() { GetRadWindow().Close(); }
	</script>
</asp:Content>
