<%@ Page Language="C#" Inherits="SSWeb.Admin.frmSkins" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="pnlUpdate" runat="server"><ContentTemplate>
		<table class="FormTable">
			<tr><td><evbedex:GlobalizedLabel ID="lblDefaultSkin" runat="server" ResourceIDPage="DefaultSkin" /></td><td><asp:DropDownList ID="lstSkins" runat="server" /></td></tr>
			<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkEnable" runat="server" ResourceIDPage="AllowSiteOverride" /></td></tr>
		</table>
	</ContentTemplate></asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// After a save the shell reloads, so the new skin shows everywhere.
		function refresh() { top.location.reload(); }
	</script>
</asp:Content>
