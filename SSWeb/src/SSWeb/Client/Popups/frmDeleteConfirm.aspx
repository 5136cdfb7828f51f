<%@ Page Language="C#" Inherits="SSWeb.Client.Popups.frmDeleteConfirm" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnDelete" runat="server" ResourceIDGlobal="@Delete" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="window.close(); return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:Label ID="lblConfirm" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// After the delete the opener leaves the deleted report.
		function HandleDeletionSuccess()
		{
			try { if (opener && opener.ReportDeleted) opener.ReportDeleted(); } catch (e) { }
			window.close();
		}
	</script>
</asp:Content>
