<%@ Page Language="C#" Inherits="SSWeb.Admin.frmServers" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnAdd" runat="server" ResourceIDGlobal="@Add" NavigateURL="frmServer.aspx" />
	<evbedex:ButtonBarEditIcon ID="btnEdit" runat="server" HyperGridControl="HyperGrid1" />
	<evbedex:ButtonBarDeleteIcon ID="btnDelete" runat="server" HyperGridControl="HyperGrid1" />
</asp:Content>
<asp:Content ContentPlaceHolderID="SPH" runat="server">
	<evbedex:GlobalizedLabel ID="lblSearch" runat="server" ResourceIDGlobal="@Search" />
	<asp:TextBox ID="txtSearchString" runat="server" />
	<evbedex:ButtonBarIcon ID="btnGo" runat="server" ResourceIDGlobal="@Go" />
	<evbedex:ButtonBarIcon ID="btnClear" runat="server" ResourceIDGlobal="@Clear" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<evbedex:HyperContextMenu ID="HyperContextMenu1" runat="server" />
	<asp:UpdatePanel ID="UpdatePanel1" runat="server">
		<ContentTemplate>
			<hc:HyperGrid ID="HyperGrid1" runat="server" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="FPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel2" runat="server">
		<ContentTemplate>
			<hc:HyperPager ID="HyperPager1" runat="server" HyperGridControl="HyperGrid1" />
		</ContentTemplate>
	</asp:UpdatePanel>
	<asp:UpdatePanel ID="UpdatePanel3" runat="server">
		<ContentTemplate>
			<asp:Label ID="CounterLabel" runat="server" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
