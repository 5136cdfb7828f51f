<%@ Page Language="C#" Inherits="SSWeb.UserControls.Popups.frmHelp" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="true" %>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:Label ID="InjectScript" runat="server" />
	<table class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDGlobal="@HelpForThisPageInfo" /></td><td><asp:Literal ID="HelpForThisPage" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDGlobal="@HelpContentsInfo" /></td><td><asp:Literal ID="HelpContents" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="Globalizedlabel3" runat="server" ResourceIDGlobal="@HelpSearchInfo" /></td><td><asp:Literal ID="HelpSearch" runat="server" /></td></tr>
		<tr><td colspan="2"><a id="STLink" runat="server"><asp:Literal ID="ProductName" runat="server" /></a></td></tr>
	</table>
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="CancelButton" runat="server" ResourceIDGlobal="@Close" ClientSideScriptOnClick="window.close()" />
</asp:Content>
