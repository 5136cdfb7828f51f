<%@ Page Language="C#" Inherits="SSWeb.HelperClasses.CustomPage" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="true" %>
<script runat="server">
	// The site field takes a site ID, or ADMIN for the system administrator.
	protected void Page_Load(object sender, EventArgs e)
	{
		btnLogin.Text = GlobalString("@LogIn");
		if (!IsPostBack)
			return;

		bool ok;
		try
		{
			ok = SSWeb.HelperClasses.Authentication.Login(txtSite.Text.Trim(), txtUsername.Text.Trim(), txtPassword.Text);
		}
		catch
		{
			ok = false;
		}

		// The system administrator goes through the first-run wizard, and a site user through the
		// first-login wizard, as whole pages until they are finished.
		if (ok && SSWeb.HelperClasses.Authentication.SystemAdminLoggedIn)
			Response.Redirect(SmarterStats.Config.AppConfigFile.Settings.WelcomeWizardProgress < new SSWeb.Admin.frmWelcome().lastStep ? "Admin/frmWelcome.aspx" : "Default.aspx");
		else if (ok)
			Response.Redirect(SSWeb.Global.CurrentUser.WizardStep < new SSWeb.Client.frmWelcome().lastStep ? "Client/frmWelcome.aspx" : "Default.aspx");
		else
			lblFailure.Text = GlobalString("@LoginFailed");
	}
</script>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<table class="LoginFields">
		<tr>
			<td><%= GlobalString("@SiteID") %></td>
			<td><asp:TextBox ID="txtSite" runat="server" /></td>
		</tr>
		<tr>
			<td><%= GlobalString("@Username") %></td>
			<td><asp:TextBox ID="txtUsername" runat="server" /></td>
		</tr>
		<tr>
			<td><%= GlobalString("@Password") %></td>
			<td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></td>
		</tr>
		<tr>
			<td></td>
			<td><asp:Button ID="btnLogin" runat="server" /></td>
		</tr>
	</table>
	<asp:Label ID="lblFailure" runat="server" CssClass="LoginFailure" />
</asp:Content>
