<%@ Page Language="C#" Inherits="SSWeb.Admin.Popups.frmSitesDeleteLogs" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<evbedex:GlobalizedLabel ID="lblNoteText" runat="server" /><br />
	<evbedex:GlobalizedCheckbox ID="chkRemoveLogs" runat="server" ResourceIDPage="RemoveLogs" />
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnOk" runat="server" ResourceIDGlobal="@OK" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="GetRadWindow().Close()" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		function btnOK_Click()
		{
			CloseAndRefresh();
		}
	</script>
</asp:Content>
