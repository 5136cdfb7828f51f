<%@ Page Language="C#" Inherits="SSWeb.Admin.Popups.frmImpersonateUser" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<evbedex:GlobalizedLabel ID="lblUsername" runat="server" ResourceIDGlobal="@Username" />
	<evbedex:HyperTextBox ID="txtUsername" runat="server" ButtonName="btnOK" />
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnOK" runat="server" ResourceIDGlobal="@OK" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="GetRadWindow().Close()" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The admin is now logged in as the user: the shell opens in a new window.
		function OpenNewWindow()
		{
			window.open('<%= VPath %>Default.aspx?Impersonating=true', '_blank');
			GetRadWindow().Close();
		}
	</script>
</asp:Content>
