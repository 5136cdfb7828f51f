<%@ Page Language="C#" Inherits="SSWeb.Client.frmEmailReportSettings" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="pnlUpdate" runat="server">
		<ContentTemplate>
			<table class="FormTable">
				<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel1" runat="server" ResourceIDPage="SmtpServer" /></td><td><asp:TextBox ID="txtSMTPServer" runat="server" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel5" runat="server" ResourceIDPage="FromAddress" /></td><td><asp:TextBox ID="txtFromAddress" runat="server" /></td></tr>
				<tr><td></td><td><evbedex:AutoCheckbox ID="chkUseAuth" runat="server" ResourceIDPage="UseAuthentication" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="lblAuthenticationUsername" runat="server" ResourceIDGlobal="@Username" /></td><td><asp:TextBox ID="txtAuthUsername" runat="server" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="lblAuthenticationPassword" runat="server" ResourceIDGlobal="@Password" /></td><td><asp:TextBox ID="txtAuthPassword" runat="server" /></td></tr>
			</table>
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
