<%@ Page Language="C#" Inherits="SSWeb.Client.Popups.Reprocess" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<evbedex:GlobalizedLabel ID="lblReprocess" runat="server" ResourceIDPage="ReprocessConfirm" />
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnOk" runat="server" ResourceIDGlobal="@OK" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="ClosePopup()" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The site is marked for reprocessing: the opener (the import settings page) is told, then the popup closes.
		function btnOK_Click()
		{
			try { if (window.opener && window.opener.ReprocessDone) window.opener.ReprocessDone(); } catch (e) { }
			ClosePopup();
		}
		function ClosePopup() { window.close(); }
	</script>
</asp:Content>
