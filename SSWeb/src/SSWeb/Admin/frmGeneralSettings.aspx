<%@ Page Language="C#" Inherits="SSWeb.Admin.frmGeneralSettings" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@Tab_Administrator" />
		<telerik:Tab ID="Tab2" runat="server" Text="@Tab_ProblemEmails" />
		<telerik:Tab ID="Tab3" runat="server" Text="@Tab_WebInterface" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<telerik:RadMultiPage ID="MP1" runat="server">
		<telerik:PageView ID="pvOptions" runat="server">
			<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
				<table id="tblOptions" runat="server" class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="lblSiteIDLabel" runat="server" ResourceIDGlobal="@SiteID" /></td><td><evbedex:GlobalizedLabel ID="lblSiteId" runat="server" Text="ADMIN" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblUserName" runat="server" ResourceIDGlobal="@Username" /></td><td><asp:TextBox ID="txtAdminUsername" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblPasswordOld" runat="server" ResourceIDPage="CurrentPassword" /></td><td><asp:TextBox ID="txtAdminOldPassword" runat="server" TextMode="Password" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblPasswordNew" runat="server" ResourceIDPage="NewPassword" /></td><td><asp:TextBox ID="txtAdminNewPassword" runat="server" TextMode="Password" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblPasswordConfirm" runat="server" ResourceIDPage="ConfirmPassword" /></td><td><asp:TextBox ID="txtAdminConfirmPassword" runat="server" TextMode="Password" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
		<telerik:PageView ID="pvAdministrativeEmails" runat="server">
			<asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
				<table id="tblAdministraativeEmails" runat="server" class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="lblSmtpServer" runat="server" ResourceIDPage="SmtpServer" /></td><td><asp:TextBox ID="txtSmtpServer" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblEmailAddress" runat="server" ResourceIDPage="ProblemsEmailAddress" /></td><td><asp:TextBox ID="txtProblemsEmailAddress" runat="server" /></td></tr>
					<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkProblemEmailsEnabled" runat="server" ResourceIDPage="ProblemEmailsEnabled" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
		<telerik:PageView ID="pvWebSettings" runat="server">
			<asp:UpdatePanel ID="UpdatePanel3" runat="server"><ContentTemplate>
				<table id="Table1" runat="server" class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel6" runat="server" ResourceIDPage="RowsPerPage" /></td><td><asp:DropDownList ID="lstRows" runat="server" /></td></tr>
					<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkEnableAutoReminderPopups" runat="server" ResourceIDPage="EnableAutoReminderPopups" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
	</telerik:RadMultiPage>
</asp:Content>
