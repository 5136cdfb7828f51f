<%@ Page Language="C#" Inherits="SSWeb.Admin.Popups.frmServerChange" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<table class="FieldTable">
		<tr id="trServer" runat="server">
			<td><evbedex:GlobalizedLabel ID="lblServer" runat="server" ResourceIDPage="Server" /></td>
			<td><asp:DropDownList ID="lstServer" runat="server" /></td>
		</tr>
	</table>
</asp:Content>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnOk" runat="server" ResourceIDGlobal="@OK" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="GetRadWindow().Close()" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The server is kept in the session; the site page shows it after its refresh.
		function btnOK_Click()
		{
			var wnd = GetRadWindow();
			wnd.BrowserWindow.ServerPicked();
			wnd.Close();
		}
	</script>
</asp:Content>
