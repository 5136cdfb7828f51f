<%@ Page Language="C#" Inherits="SSWeb.Client.Popups.frmFavoriteReport" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="window.close(); return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<table id="tblReportItem" runat="server" class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="lblReportItem" runat="server" ResourceIDPage="ReportItem" /></td><td><asp:Label ID="lblReportItemCont" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblName" runat="server" ResourceIDPage="Name" /></td><td><asp:TextBox ID="txtName" runat="server" Columns="40" /></td></tr>
		<tr id="trDateRange" runat="server"><td><evbedex:GlobalizedLabel ID="lblDateRange" runat="server" ResourceIDPage="DateRange" /></td><td><asp:DropDownList ID="lstDateRange" runat="server" /></td></tr>
		<tr id="trRows" runat="server"><td><evbedex:GlobalizedLabel ID="lblRows" runat="server" ResourceIDPage="Rows" /></td><td><asp:DropDownList ID="lstRows" runat="server" /></td></tr>
		<tr id="trSort" runat="server"><td><evbedex:GlobalizedLabel ID="lbSort" runat="server" ResourceIDPage="Sort" /></td><td><asp:DropDownList ID="lstSort" runat="server" /></td></tr>
		<tr id="trChart" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDPage="Chart" /></td><td><asp:DropDownList ID="lstChart" runat="server" /></td></tr>
		<tr id="trValue1" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDPage="Value1" /></td><td><asp:DropDownList ID="lstValue1" runat="server" /></td></tr>
		<tr id="trValue2" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel3" runat="server" ResourceIDPage="Value2" /></td><td><asp:DropDownList ID="lstValue2" runat="server" /></td></tr>
		<tr id="trFilterSet" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel4" runat="server" ResourceIDPage="FilterSet" /></td><td><asp:DropDownList ID="lstFilterSet" runat="server" /></td></tr>
		<tr id="trSpiderFilter" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel5" runat="server" ResourceIDPage="SpiderFilter" /></td><td><asp:DropDownList ID="lstSpiderFilter" runat="server" /></td></tr>
	</table>
	<table id="tblInteractive" runat="server" class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel10" runat="server" ResourceIDPage="Name" /></td><td><asp:TextBox ID="txtName_Int" runat="server" Columns="40" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel9" runat="server" ResourceIDPage="Question" /></td><td><asp:DropDownList ID="lstInteractiveQuestions" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel12" runat="server" ResourceIDPage="ResourceURL" /></td><td><asp:TextBox ID="txtResourceURL" runat="server" Columns="40" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel13" runat="server" ResourceIDPage="Rows" /></td><td><asp:DropDownList ID="lstRows_Int" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel15" runat="server" ResourceIDPage="DateRange" /></td><td><asp:DropDownList ID="lstDateRange_Int" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel14" runat="server" ResourceIDPage="FilterSet" /></td><td><asp:DropDownList ID="lstFilterSet_Int" runat="server" /></td></tr>
	</table>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// After the save: the opener's navigation shows the new favorite.
		function ReloadLeftBar()
		{
			try { if (opener && opener.ReloadMenu) opener.ReloadMenu(); } catch (e) { }
			window.close();
		}
	</script>
</asp:Content>
