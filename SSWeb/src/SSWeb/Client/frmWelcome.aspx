<%@ Page Language="C#" Inherits="SSWeb.Client.frmWelcome" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<div id="divNormalPage" runat="server">
		<div id="Div1" runat="server" class="WizardSteps">
			<asp:Literal ID="LeftTextAreaPreface" runat="server" />
			<asp:Literal ID="lblLeftTextArea" runat="server" />
		</div>
		<asp:UpdatePanel ID="AjaxUpdatePnl" runat="server">
			<ContentTemplate>
				<asp:MultiView ID="mvWizard" runat="server">
					<asp:View ID="ViewChartBodyType" runat="server">
						<table class="FormTable">
							<tr><td colspan="2"><evbedex:GlobalizedLabel ID="G9" runat="server" ResourceIDPage="ReportOptions" /></td></tr>
							<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel4" runat="server" ResourceIDPage="DefaultDateRange" /></td><td><asp:DropDownList ID="lstDefaultDateRange" runat="server" /></td></tr>
							<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel5" runat="server" ResourceIDPage="DefaultRows" /></td><td><asp:DropDownList ID="lstDefaultRows" runat="server" /></td></tr>
							<tr><td><evbedex:GlobalizedLabel ID="lblChartBodyType" runat="server" ResourceIDPage="ChartType" /></td><td><asp:DropDownList ID="ddlChartBodyType" runat="server" AutoPostBack="true" /></td></tr>
							<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkShowCharts" runat="server" ResourceIDPage="ShowCharts" /></td></tr>
							<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkEnableAnimation" runat="server" ResourceIDPage="EnableAnimation" /></td></tr>
						</table>
					</asp:View>
					<asp:View ID="ViewDone" runat="server">
						<evbedex:GlobalizedLabel ID="GlobalizedLabel10" runat="server" ResourceIDPage="Done" />
						<evbedex:GlobalizedLabel ID="GlobalizedLabel6" runat="server" ResourceIDPage="DoneDetails" />
						<asp:Literal ID="lblChart" runat="server" />
					</asp:View>
				</asp:MultiView>
			</ContentTemplate>
		</asp:UpdatePanel>
	</div>
</asp:Content>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnBack" runat="server" ResourceIDGlobal="@Back" />
	<evbedex:ButtonBarIcon ID="btnNext" runat="server" ResourceIDGlobal="@Next" />
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Finish" />
</asp:Content>
