<%@ Page Language="C#" Inherits="SSWeb.Admin.frmExtensionSettings" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate><table id="tblAdministraativeEmails" runat="server" /></ContentTemplate></asp:UpdatePanel>
	<%-- Outside update panels and server tables: Mono indents a text area's content by the nesting depth, and the tabs would be posted back. --%>
	<table class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="lblDownloads" runat="server" ResourceIDPage="Downloads" /></td><td><asp:TextBox ID="txtDownloads" runat="server" TextMode="MultiLine" Rows="6" Columns="20" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblDocuments" runat="server" ResourceIDPage="Documents" /></td><td><asp:TextBox ID="txtDocuments" runat="server" TextMode="MultiLine" Rows="6" Columns="20" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblDynamicPages" runat="server" ResourceIDPage="DynamicPages" /></td><td><asp:TextBox ID="txtDynamicPages" runat="server" TextMode="MultiLine" Rows="6" Columns="20" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblImages" runat="server" ResourceIDPage="Images" /></td><td><asp:TextBox ID="txtImages" runat="server" TextMode="MultiLine" Rows="6" Columns="20" /></td></tr>
	</table>
</asp:Content>
