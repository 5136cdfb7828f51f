<%@ Page Language="C#" Inherits="SSWeb.Client.frmCustomReportItem" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UP1" runat="server">
		<ContentTemplate>
			<table class="FormTable">
				<tr><td><evbedex:GlobalizedLabel ID="ReportItemLabel" runat="server" ResourceIDPage="ReportItem" /></td><td><asp:DropDownList ID="lstReports" runat="server" AutoPostBack="true" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="NameLabel" runat="server" ResourceIDPage="Name" /></td><td><asp:TextBox ID="txtName" runat="server" Columns="40" /></td></tr>
				<tr id="trDateRange" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel6" runat="server" ResourceIDPage="DateRange" /></td><td><asp:Label ID="lblDateRange" runat="server" Visible="false" /><asp:DropDownList ID="lstDateRange" runat="server" /></td></tr>
				<tr id="trRows" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel7" runat="server" ResourceIDPage="Rows" /></td><td><asp:Label ID="lblRows" runat="server" Visible="false" /><asp:DropDownList ID="lstRows" runat="server" /></td></tr>
				<tr id="trSortBy" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel8" runat="server" ResourceIDPage="SortBy" /></td><td><asp:Label ID="lblSortBy" runat="server" Visible="false" /><asp:DropDownList ID="lstSortBy" runat="server" /></td></tr>
				<tr id="trChart" runat="server"><td><evbedex:AutoLabel ID="ChartLabel" runat="server"/></td><td><asp:Label ID="lblChart" runat="server" Visible="false" /><asp:DropDownList ID="lstChart" runat="server" /></td></tr>
				<tr id="trValue1" runat="server"><td><evbedex:AutoLabel ID="Value1Label" runat="server"/></td><td><asp:Label ID="lblValue1" runat="server" Visible="false" /><asp:DropDownList ID="lstValue1" runat="server" /></td></tr>
				<tr id="trValue2" runat="server"><td><evbedex:AutoLabel ID="Value2Label" runat="server"/></td><td><asp:Label ID="lblValue2" runat="server" Visible="false" /><asp:DropDownList ID="lstValue2" runat="server" /></td></tr>
				<tr id="trSpiderFilter" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel5" runat="server" ResourceIDPage="SpiderFilter" /></td><td><asp:Label ID="lblSpiderFilter" runat="server" Visible="false" /><asp:DropDownList ID="lstSpiderFilter" runat="server" /></td></tr>
				<tr id="trFilterSet" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDPage="FilterSet" /></td><td><asp:Label ID="lblFilterSet" runat="server" Visible="false" /><asp:DropDownList ID="lstFilterSet" runat="server" /></td></tr>
			</table>
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
