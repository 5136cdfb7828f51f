<%@ Page Language="C#" Inherits="SSWeb.Client.frmSkins" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<table class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="lblDefaultSkin" runat="server" ResourceIDPage="DefaultSkin" /></td><td><asp:DropDownList ID="lstSkins" runat="server" /></td></tr>
		<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkEnable" runat="server" ResourceIDPage="AllowUserOverride" /></td></tr>
	</table>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// After a save the shell is reloaded so that the new skin shows.
		function refresh() { if (parent != self) parent.location.reload(); else location.reload(); }
	</script>
</asp:Content>
