<%@ Page Language="C#" Inherits="SSWeb.Admin.frmViewLogs" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSearch" runat="server" ResourceIDGlobal="@Search" />
	<evbedex:ButtonBarIcon ID="btnDownload" runat="server" ResourceIDGlobal="@Download" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
		<table id="tblSelect" runat="server" class="FormTable">
			<tr id="trServer" runat="server"><td><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDPage="Server" /></td><td><asp:DropDownList ID="ddlServer" runat="server" AutoPostBack="true" /></td></tr>
			<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel4" runat="server" ResourceIDPage="Date" /></td><td><telerik:RadDatePicker ID="dtDate" runat="server" /></td></tr>
			<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDPage="LogType" /></td><td><asp:DropDownList ID="ddType" runat="server" /></td></tr>
			<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel3" runat="server" ResourceIDPage="SearchFor" /></td><td><asp:TextBox ID="txtSearchString" runat="server" /></td></tr>
		</table>
	</ContentTemplate></asp:UpdatePanel>
	<%-- Outside update panels and server tables: Mono indents a text area's content by the nesting depth. The box
	     shows when tblResults is rendered before it (SV5.css). --%>
	<table id="tblResults" runat="server" visible="false" />
	<asp:TextBox ID="txtResults" runat="server" TextMode="MultiLine" Rows="25" Columns="120" ReadOnly="true" CssClass="LogResults" />
</asp:Content>
