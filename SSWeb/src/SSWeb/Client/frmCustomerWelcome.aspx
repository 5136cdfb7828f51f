<%@ Page Language="C#" Inherits="SSWeb.Client.frmCustomerWelcome" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<div class="CurrentDate"><asp:Literal ID="ltrlCurrentDate" runat="server" /></div>
	<table id="MainTable" runat="server" class="Dashboard" width="100%">
		<tr>
			<td valign="top" width="50%">
				<table id="ReportRow1" runat="server" width="100%">
					<tr><td class="ReportTitle"><evbedex:GlobalizedLabel ID="Globalizedlabel1" runat="server" ResourceIDPage="ActivityByDay" /></td></tr>
					<tr><td><asp:Literal ID="Report1" runat="server" /></td></tr>
				</table>
			</td>
			<td valign="top" width="50%">
				<table id="ReportRow4" runat="server" width="100%">
					<tr><td class="ReportTitle"><evbedex:GlobalizedLabel ID="Globalizedlabel4" runat="server" ResourceIDPage="BandwidthByDay" /></td></tr>
					<tr><td><asp:Literal ID="Report4" runat="server" /></td></tr>
				</table>
			</td>
		</tr>
		<tr>
			<td valign="top">
				<table id="ReportRow2" runat="server" width="100%">
					<tr><td class="ReportTitle"><evbedex:GlobalizedLabel ID="Globalizedlabel2" runat="server" ResourceIDPage="TopReferrers" /></td></tr>
					<tr><td><asp:Literal ID="Report2" runat="server" /></td></tr>
				</table>
			</td>
			<td valign="top">
				<table id="ReportRow5" runat="server" width="100%">
					<tr><td class="ReportTitle"><evbedex:GlobalizedLabel ID="Globalizedlabel5" runat="server" ResourceIDPage="TopSearchEngines" /></td></tr>
					<tr><td><asp:Literal ID="Report5" runat="server" /></td></tr>
				</table>
			</td>
		</tr>
		<tr>
			<td valign="top">
				<table id="ReportRow6" runat="server" width="100%">
					<tr><td class="ReportTitle"><evbedex:GlobalizedLabel ID="Globalizedlabel6" runat="server" ResourceIDPage="TopSearchPhrases" /></td></tr>
					<tr><td><asp:Literal ID="Report6" runat="server" /></td></tr>
				</table>
			</td>
			<td valign="top">
				<table id="ReportRow3" runat="server" width="100%">
					<tr><td class="ReportTitle"><evbedex:GlobalizedLabel ID="Globalizedlabel3" runat="server" ResourceIDPage="TopPages" /></td></tr>
					<tr><td><asp:Literal ID="Report3" runat="server" /></td></tr>
				</table>
			</td>
		</tr>
	</table>
</asp:Content>
