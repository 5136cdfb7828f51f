<%@ Page Language="C#" Inherits="SSWeb.Admin.frmReportSettings" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@Tab_Options" />
		<telerik:Tab ID="Tab2" runat="server" Text="@Tab_DNSResolution" />
		<telerik:Tab ID="Tab3" runat="server" Text="@Tab_EmailReports" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<telerik:RadMultiPage ID="MP1" runat="server">
		<telerik:PageView ID="pvOptions" runat="server">
			<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
				<table id="tblOptions" runat="server" class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="lblMaxDaysForStandardReports" runat="server" ResourceIDPage="DaysForStandardReports" /></td><td><asp:TextBox ID="txtDefaultStandardReportDayRange" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblMaxDaysForCustomReports" runat="server" ResourceIDPage="DaysForCustomReports" /></td><td><asp:TextBox ID="txtDefaultCustomReportDayRange" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblMaxItemsPerCustomReport" runat="server" ResourceIDPage="MaxItemsPerCustomReport" /></td><td><asp:TextBox ID="txtCustomReportItemLimit" runat="server" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
		<telerik:PageView ID="pvDNSResolution" runat="server">
			<asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
				<table id="Table1" runat="server" class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="lblMaxIPsToResolve" runat="server" ResourceIDPage="DNSThreads" /></td><td><asp:TextBox ID="txtMaxDNSThreads" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel6" runat="server" ResourceIDPage="MaxIPsToResolve" /></td><td><asp:DropDownList ID="lstMaxRowsDns" runat="server" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
		<telerik:PageView ID="pvEmail" runat="server">
			<asp:UpdatePanel ID="UpdatePanel3" runat="server"><ContentTemplate>
				<table id="tblAdministraativeEmails" runat="server" class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="lblProcessingInterval" runat="server" ResourceIDPage="SendInterval" /></td><td><asp:DropDownList ID="lstSendInterval" runat="server" /> <evbedex:GlobalizedLabel ID="lblHours" runat="server" ResourceIDGlobal="@Hours" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="lblSleepBetweenReports" runat="server" ResourceIDPage="SleepBetweenReports" /></td><td><asp:DropDownList ID="lstSleepTime" runat="server" /> <evbedex:GlobalizedLabel ID="lblMilliseconds" runat="server" ResourceIDGlobal="@Milliseconds" /></td></tr>
					<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkSendErrorsEnabled" runat="server" ResourceIDPage="SendErrorsEnabled" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
	</telerik:RadMultiPage>
</asp:Content>
