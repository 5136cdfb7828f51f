<%@ Page Language="C#" Inherits="SSWeb.Admin.frmWelcome" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="LPH" runat="server">
	<div id="Div1" runat="server" class="WizardLeftText">
		<asp:Literal ID="LeftTextAreaPreface" runat="server" />
		<asp:Literal ID="lblLeftTextArea" runat="server" />
	</div>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<div id="divNormalPage" runat="server">
		<asp:MultiView ID="mvWizard" runat="server" ActiveViewIndex="0">
			<asp:View ID="ViewUserPass" runat="server">
				<p><evbedex:GlobalizedLabel ID="G9" runat="server" ResourceIDPage="UserPassIntro" /></p>
				<table>
					<tr>
						<td><evbedex:GlobalizedLabel ID="Globalizedlabel2" runat="server" ResourceIDGlobal="@Username" /></td>
						<td><evbedex:ValidatedTextBox ID="txtAdminUsername" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="Globalizedlabel3" runat="server" ResourceIDGlobal="@Password" /></td>
						<td><asp:TextBox ID="txtAdminPassword" runat="server" TextMode="Password" /> <asp:Label ID="lblOptionalPass" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="Globalizedlabel18" runat="server" ResourceIDGlobal="@VerifyPassword" /></td>
						<td><asp:TextBox ID="txtVerifyAdminPassword" runat="server" TextMode="Password" /> <asp:Label ID="lblOptionalVerifyPass" runat="server" /></td>
					</tr>
				</table>
			</asp:View>
			<asp:View ID="ViewSiteDefaults" runat="server">
				<p><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDPage="SiteDefaultsIntro" /></p>
				<table>
					<tr>
						<td><evbedex:GlobalizedLabel ID="lblSmarterLogsPath" runat="server" ResourceIDPage="SmarterLogsPath" /></td>
						<td><asp:TextBox ID="txtSmarterLogsPath" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="lblTimeZone" runat="server" ResourceIDGlobal="@TimeZone" /></td>
						<td><asp:DropDownList ID="lstTimeZone" runat="server" /></td>
					</tr>
				</table>
			</asp:View>
			<asp:View ID="ViewAddSiteQuestion" runat="server">
				<p><evbedex:GlobalizedLabel ID="GlobalizedLabel9" runat="server" ResourceIDPage="AddSiteQuestion" /></p>
				<asp:RadioButton ID="rdoYes" runat="server" GroupName="AddSite" Checked="true" /><br />
				<asp:RadioButton ID="rdoNo" runat="server" GroupName="AddSite" />
			</asp:View>
			<asp:View ID="ViewAddSite" runat="server">
				<p><evbedex:GlobalizedLabel ID="lblAddFirstSite" runat="server" ResourceIDPage="AddFirstSite" /></p>
				<table>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel7" runat="server" ResourceIDGlobal="@SiteId" /></td>
						<td><asp:Label ID="lblSiteId" runat="server" /><asp:TextBox ID="txtSiteId" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel8" runat="server" ResourceIDGlobal="@SiteName" /></td>
						<td><asp:TextBox ID="txtSiteName" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel12" runat="server" ResourceIDPage="SiteAdminUsername" /></td>
						<td><evbedex:ValidatedTextBox ID="txtAdminNewUserName" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel13" runat="server" ResourceIDPage="SiteAdminPassword" /></td>
						<td><evbedex:ValidatedTextBox ID="txtAdminNewPassword" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel17" runat="server" ResourceIDGlobal="@LogLocation" /></td>
						<td><asp:DropDownList ID="lstLogLocation" runat="server" /></td>
					</tr>
				</table>
			</asp:View>
			<asp:View ID="ViewLogLocation" runat="server">
				<p><evbedex:GlobalizedLabel ID="GlobalizedLabel4" runat="server" ResourceIDPage="LogLocationIntro" /></p>
				<table>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel48" runat="server" ResourceIDGlobal="@LogWildcard" /></td>
						<td><asp:TextBox ID="txtWildcard" runat="server" Text="*.log" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel49" runat="server" ResourceIDGlobal="@LogFormat" /></td>
						<td><asp:DropDownList ID="lstLogFormat" runat="server" /></td>
					</tr>
					<tr id="tblLogPath" runat="server">
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel19" runat="server" ResourceIDGlobal="@LogFolder" /></td>
						<td><asp:TextBox ID="txtLogFileDirectory" runat="server" /></td>
					</tr>
				</table>
			</asp:View>
			<asp:View ID="ViewLogLocationFTP" runat="server">
				<p><evbedex:GlobalizedLabel ID="GlobalizedLabel5" runat="server" ResourceIDPage="LogLocationFtpIntro" /></p>
				<table>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel11" runat="server" ResourceIDGlobal="@LogWildcard" /></td>
						<td><asp:TextBox ID="txtWildcardFTP" runat="server" Text="*.log" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel14" runat="server" ResourceIDGlobal="@LogFormat" /></td>
						<td><asp:DropDownList ID="lstLogFormatFTP" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel26" runat="server" ResourceIDGlobal="@FtpServer" /></td>
						<td><asp:TextBox ID="txtFtpServer" runat="server" /> <asp:Button ID="btnFtpTestButton" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel27" runat="server" ResourceIDGlobal="@FtpPort" /></td>
						<td><asp:TextBox ID="txtFtpPort" runat="server" Text="21" /> <evbedex:GlobalizedCheckbox ID="chkFtpSupportsResume" runat="server" ResourceIDGlobal="@FtpSupportsResume" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel28" runat="server" ResourceIDGlobal="@Username" /></td>
						<td><asp:TextBox ID="txtFtpUsername" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel29" runat="server" ResourceIDGlobal="@Password" /></td>
						<td><asp:TextBox ID="txtFtpPassword" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel30" runat="server" ResourceIDGlobal="@FtpDirectory" /></td>
						<td><asp:TextBox ID="txtFtpDirectory" runat="server" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel31" runat="server" ResourceIDGlobal="@FtpInterval" /></td>
						<td><asp:DropDownList ID="lstFtpInterval" runat="server" /></td>
					</tr>
				</table>
			</asp:View>
			<asp:View ID="ViewDone" runat="server">
				<p><evbedex:GlobalizedLabel ID="GlobalizedLabel10" runat="server" ResourceIDPage="DoneTitle" /></p>
				<p><evbedex:GlobalizedLabel ID="GlobalizedLabel6" runat="server" ResourceIDPage="DoneText" /></p>
			</asp:View>
		</asp:MultiView>
	</div>
</asp:Content>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnHelp" runat="server" ResourceIDGlobal="@Help" />
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnBack" runat="server" ResourceIDGlobal="@Back" />
	<evbedex:ButtonBarIcon ID="btnNext" runat="server" ResourceIDGlobal="@Next" />
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Finish" />
</asp:Content>
