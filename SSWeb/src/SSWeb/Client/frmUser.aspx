<%@ Page Language="C#" Inherits="SSWeb.Client.frmUser" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnShowPassword" runat="server" ResourceIDGlobal="@ShowPassword" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" NavigateURL="frmUsers.aspx" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@TabUserInformation" />
		<telerik:Tab ID="Tab2" runat="server" Text="@TabReportOptions" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<telerik:RadMultiPage ID="MP1" runat="server">
		<telerik:PageView ID="pvUserInformation" runat="server">
			<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
				<table class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel3" runat="server" ResourceIDGlobal="@Username" /></td><td><vc:VTextBox ID="txtUserName" runat="server" /></td></tr>
					<tr id="trPassword" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel7" runat="server" ResourceIDGlobal="@Password" /></td><td><asp:Label ID="lblPassword" runat="server" /></td></tr>
					<tr id="trCurrentPassword" runat="server"><td><evbedex:GlobalizedLabel ID="gl1" runat="server" ResourceIDPage="CurrentPassword" /></td><td><asp:TextBox ID="txtCurrentPassword" runat="server" TextMode="Password" /></td></tr>
					<tr id="trNewPassword" runat="server"><td><asp:Label ID="lblNewPassword" runat="server" /></td><td><asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" /></td></tr>
					<tr id="trNewPasswordConfirmed" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDPage="ConfirmPassword" /></td><td><asp:TextBox ID="txtNewPasswordConfirmed" runat="server" TextMode="Password" /></td></tr>
					<tr id="trDomainAdmin" runat="server"><td></td><td><evbedex:GlobalizedCheckbox ID="chkDomainAdmin" runat="server" ResourceIDPage="SiteAdministrator" /></td></tr>
					<tr id="SkinRow" runat="server"><td><evbedex:GlobalizedLabel ID="lblDefaultSkin" runat="server" ResourceIDPage="Skin" /></td><td><asp:DropDownList ID="lstSkins" runat="server" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
		<telerik:PageView ID="pvReportOptions" runat="server">
			<asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
				<table class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel4" runat="server" ResourceIDPage="DefaultDateRange" /></td><td><asp:DropDownList ID="lstDefaultDateRange" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel5" runat="server" ResourceIDPage="DefaultRows" /></td><td><asp:DropDownList ID="lstDefaultRows" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblChartType" runat="server" ResourceIDPage="ChartType" /></td><td><asp:DropDownList ID="lstChartType" runat="server" AutoPostBack="true" /></td></tr>
					<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkShowCharts" runat="server" ResourceIDPage="ShowCharts" /></td></tr>
					<tr id="ChartPerspective3dRow" runat="server"><td><evbedex:GlobalizedLabel ID="lblChartPerspective3d" runat="server" ResourceIDPage="ChartPerspective3D" /></td><td><asp:DropDownList ID="lstChartPerspective3d" runat="server" /></td></tr>
					<tr id="EnableAnimationRow" runat="server"><td></td><td><evbedex:GlobalizedCheckbox ID="chkEnableAnimation" runat="server" ResourceIDPage="EnableAnimation" /></td></tr>
					<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkResolveIps" runat="server" ResourceIDPage="ResolveIPs" /></td></tr>
					<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkAutoGenerate" runat="server" ResourceIDPage="AutoGenerate" /></td></tr>
					<tr id="RandomizeChartColorsRow" runat="server"><td></td><td><evbedex:GlobalizedCheckbox ID="chkRandomizeChartColors" runat="server" ResourceIDPage="RandomizeChartColors" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
	</telerik:RadMultiPage>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// After a skin change the shell is reloaded so that the new skin shows.
		function refresh() { if (parent != self) parent.location.reload(); else location.reload(); }
	</script>
</asp:Content>
