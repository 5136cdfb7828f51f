<%@ Page Language="C#" Inherits="SSWeb.Client.frmViewReports" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel2" runat="server" RenderMode="Inline">
		<ContentTemplate>
			<evbedex:ButtonBarIcon ID="btnAddToFavorites" runat="server" ResourceIDGlobal="@AddToFavorites" />
			<evbedex:ButtonBarIcon ID="btnSendEmail" runat="server" ResourceIDGlobal="@EmailReport" />
			<evbedex:ButtonBarIcon ID="btnExport" runat="server" ResourceIDGlobal="@ExportReport" />
			<evbedex:ButtonBarIcon ID="btnEditReport" runat="server" ResourceIDGlobal="@EditReport" Visible="false" />
			<evbedex:ButtonBarIcon ID="btnDeleteReport" runat="server" ResourceIDGlobal="@DeleteReport" Visible="false" />
		</ContentTemplate>
	</asp:UpdatePanel>
	<asp:UpdatePanel ID="UpdatePanel3" runat="server" RenderMode="Inline">
		<ContentTemplate>
			<evbedex:ButtonBarIcon ID="btnPrint" runat="server" ResourceIDGlobal="@PrintReport" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<telerik:RadSplitter ID="RadSplitter1" runat="server" Width="100%" Orientation="Vertical">
		<telerik:RadPane ID="ContentLeftPanel" runat="server">
			<div id="divDataMining1" runat="server" visible="false">
				<table id="Table2" runat="server">
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel10" runat="server" ResourceIDPage="DataMiningTitle" /></td>
					</tr>
					<tr>
						<td><evbedex:GlobalizedLabel ID="GlobalizedLabel11" runat="server" ResourceIDPage="DataMiningInstructions" /></td>
					</tr>
				</table>
			</div>
			<table id="tblDataMining2" runat="server" visible="false">
				<tr>
					<td><evbedex:GlobalizedLabel ID="lblFullPath" runat="server" ResourceIDPage="FullPath" /></td>
					<td><asp:TextBox ID="txtFilename" runat="server" Columns="50" /> <asp:Button ID="btnInteractiveBrowse" runat="server" /></td>
				</tr>
				<tr>
					<td><evbedex:GlobalizedLabel ID="lblQuery" runat="server" ResourceIDPage="Question" /></td>
					<td><asp:DropDownList ID="lstInteractiveReports" runat="server" /> <asp:Button ID="btnGenerateReport2" runat="server" /></td>
				</tr>
			</table>
			<asp:Label ID="lblGeneratingReportSection" runat="server" style="display:none" />
			<asp:UpdatePanel ID="UP1" runat="server">
				<ContentTemplate>
					<asp:Literal ID="ltrReport" runat="server" />
					<asp:Timer ID="tmrAutoRefresh" runat="server" Enabled="false" />
				</ContentTemplate>
			</asp:UpdatePanel>
		</telerik:RadPane>
		<telerik:RadSplitBar ID="VertSplit1" runat="server" />
		<telerik:RadPane ID="ContentRightPanel" runat="server" Width="240px">
			<asp:UpdatePanel ID="UpdatePanel1" runat="server">
				<ContentTemplate>
					<div id="divCalendar" runat="server">
						<table id="tblDate" runat="server">
							<tr id="RowCal" runat="server">
								<td><telerik:RadCalendar ID="RadCalendar1" runat="server" /></td>
							</tr>
							<tr>
								<td><asp:LinkButton ID="btnShowDateRange" runat="server" /></td>
							</tr>
						</table>
					</div>
					<div id="divDatePicker" runat="server" visible="false">
						<table id="Table1" runat="server">
							<tr>
								<td><evbedex:GlobalizedLabel ID="GlobalizedLabel4" runat="server" ResourceIDPage="StartDate" /></td>
								<td><telerik:RadDatePicker ID="RadStartDate" runat="server" /></td>
							</tr>
							<tr>
								<td><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDPage="EndDate" /></td>
								<td><telerik:RadDatePicker ID="RadEndDate" runat="server" /></td>
							</tr>
							<tr>
								<td colspan="2"><asp:LinkButton ID="btnShowCalendar" runat="server" /></td>
							</tr>
						</table>
					</div>
					<table id="LegendTable" runat="server">
						<tr id="trMaxRows" runat="server">
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDPage="Rows" /></td>
							<td><asp:DropDownList ID="lstMaxRows" runat="server" /></td>
						</tr>
						<tr id="trSort" runat="server">
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel3" runat="server" ResourceIDPage="Sort" /><asp:Label ID="lblSort" runat="server" /></td>
							<td><asp:DropDownList ID="lstSort" runat="server" /></td>
						</tr>
						<tr id="trChart" runat="server">
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel5" runat="server" ResourceIDPage="Chart" /></td>
							<td><asp:DropDownList ID="lstChart" runat="server" /></td>
						</tr>
						<tr id="trVal1" runat="server">
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel6" runat="server" ResourceIDPage="Value1" /></td>
							<td><asp:DropDownList ID="lstValue1" runat="server" /></td>
						</tr>
						<tr id="trVal2" runat="server">
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel7" runat="server" ResourceIDPage="Value2" /></td>
							<td><asp:DropDownList ID="lstValue2" runat="server" /></td>
						</tr>
						<tr id="trFilterSet" runat="server">
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel8" runat="server" ResourceIDPage="FilterSet" /></td>
							<td><asp:DropDownList ID="lstFilterSet" runat="server" /></td>
						</tr>
						<tr id="trSpiderFilter" runat="server">
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel9" runat="server" ResourceIDPage="SpiderFilter" /></td>
							<td><asp:DropDownList ID="lstSpiderFilter" runat="server" /></td>
						</tr>
						<tr id="trGenerateReport" runat="server">
							<td colspan="2"><asp:Button ID="btnGenerateReport" runat="server" /></td>
						</tr>
					</table>
					<telerik:RadDatePicker ID="RadDatePicker1" runat="server" Visible="false" />
				</ContentTemplate>
			</asp:UpdatePanel>
		</telerik:RadPane>
	</telerik:RadSplitter>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The report's popups (the buttons' ClientSideScriptOnClick) open in windows of their own.
		var PopupBase = '<%= VPath %>Client/Popups/';
		function ReportPopup(page, qs, name, w, h)
		{
			var win = window.open(PopupBase + page + '?' + qs, name, 'width=' + w + ',height=' + h + ',resizable=yes,scrollbars=yes');
			if (win) win.focus();
			return false;
		}
		function FileQs(file) { return file ? '&INTFile=' + encodeURIComponent(file) : ''; }
		function AddFavoritePopup(type, id, file, qs) { return ReportPopup('frmFavoriteReport.aspx', qs, 'FavoriteWindow', 520, 480); }
		function AddFavoritePopup_Interactive(type, id, file, qs) { return ReportPopup('frmFavoriteReport.aspx', qs + FileQs(file), 'FavoriteWindow', 520, 420); }
		function ExportReportPopup(type, id, file, qs) { return ReportPopup('frmExportReport.aspx', qs + FileQs(file), 'ExportWindow', 420, 220); }
		function EmailReportPopup(type, id, file, qs) { return ReportPopup('frmEmailReport.aspx', qs + FileQs(file), 'EmailWindow', 560, 460); }
		function PrintReportPopup(type, id, file, qs) { return ReportPopup('frmPrintPreview.aspx', qs + FileQs(file), 'PrintWindow', 800, 600); }
		function DeleteReportPopup(type, id) { return ReportPopup('frmDeleteConfirm.aspx', 'Type=' + type + '&ReportId=' + encodeURIComponent(id), 'DeleteWindow', 420, 200); }
		function BrowseSitePopup(qs) { return ReportPopup('frmSiteFileBrowser.aspx', qs, 'BrowseWindow', 420, 500); }

		// Called back by the popups.
		function ReportDeleted()
		{
			var url = '<%= VPath %>Client/<%= DeleteRedirectUrl %>';
			location.href = url + (url.indexOf('?') < 0 ? '?' : '&') + 'RefreshMenu=true';
		}
		function ReloadMenu() { if (parent.UpdateSection) parent.UpdateSection('reload'); }
		function SetInteractiveFile(file) { document.getElementById('<%= txtFilename.ClientID %>').value = file; }
		function RadDataMine(file)
		{
			return ReportPopup('frmDataMine.aspx', 'file=' + encodeURIComponent(file), 'DataMineWindow', 420, 200);
		}
		function GetReportDataMine(file, report)
		{
			location.href = '<%= VPath %>Client/frmViewReports.aspx?ReportType=Interactive&File=' + encodeURIComponent(file) + '&mine=' + encodeURIComponent(report);
		}
		function HoverDataMine() { }
		function UnhoverDataMine() { }

		// The date pickers are the browser's own; Enter in the file field gets the report.
		function OpenDatePicker(picker, name) { return true; }
		function FieldFocus(field) { field.select(); }
		function EnterKeyCheck(e) { }
		function AddEvent()
		{
			var field = document.getElementById('<%= txtFilename.ClientID %>');
			if (field) field.onkeypress = function (e) { if (e.keyCode == 13) { <%= EnterPressed %>; return false; } };
		}
	</script>
</asp:Content>
