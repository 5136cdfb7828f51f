<%@ Page Language="C#" Inherits="SSWeb.Client.Popups.frmDataMine" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnGetReport" runat="server" ResourceIDGlobal="@GetReport" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="window.close(); return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:DropDownList ID="lstInteractiveReports" runat="server" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The opener shows the chosen question for the file.
		function GetReportDataMine(file, report)
		{
			try { if (opener && opener.GetReportDataMine) opener.GetReportDataMine(file, report); } catch (e) { }
			window.close();
		}
	</script>
</asp:Content>
