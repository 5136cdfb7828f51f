<%@ Page Language="C#" Inherits="SSWeb.Client.frmCustomReport" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnAdd" runat="server" ResourceIDGlobal="@AddReportItem" />
	<evbedex:ButtonBarIcon ID="btnEdit" runat="server" ResourceIDGlobal="@Edit" />
	<evbedex:ButtonBarDeleteIcon ID="btnDelete" runat="server" HyperGridControl="HyperGrid1" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="tabEditCustomReport" runat="server" Text="@Tab_CustomReport" />
		<telerik:Tab ID="tabEditReportItems" runat="server" Text="@Tab_ReportItems" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<telerik:RadMultiPage ID="MP1" runat="server">
		<telerik:PageView ID="PV1" runat="server">
			<asp:UpdatePanel ID="updatePnl" runat="server"><ContentTemplate>
				<table class="FormTable">
					<tr><td><evbedex:GlobalizedLabel ID="NameLabel" runat="server" ResourceIDPage="Name" /></td><td><asp:TextBox ID="txtName" runat="server" Columns="40" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="DateRangeLabel" runat="server" ResourceIDPage="DateRange" /></td><td><asp:DropDownList ID="lstDateRange" runat="server" /> <asp:CheckBox ID="chkLockDateRange" runat="server" /></td></tr>
					<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDPage="FilterSet" /></td><td><asp:DropDownList ID="lstFilterSet" runat="server" /> <asp:CheckBox ID="chkLockFilterSet" runat="server" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
		<telerik:PageView ID="PV2" runat="server">
			<evbedex:HyperContextMenu ID="HyperContextMenu1" runat="server" />
			<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
				<hc:HyperGrid ID="HyperGrid1" runat="server" />
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
	</telerik:RadMultiPage>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<%-- After a custom report is deleted (RefreshMenu, as frmViewReports reads it) the navigation drops it. --%>
	<% if (!IsPostBack && Request.QueryString["RefreshMenu"] == "true") { %><script type="text/javascript">parent.UpdateSection('reload');</script><% } %>
</asp:Content>
