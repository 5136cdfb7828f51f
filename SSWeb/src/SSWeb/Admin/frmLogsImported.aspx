<%@ Page Language="C#" Inherits="SSWeb.Admin.frmLogsImported" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnBack" runat="server" ResourceIDGlobal="@Back" />
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnRefresh" runat="server" ResourceIDGlobal="@Refresh" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<evbedex:HyperContextMenu ID="HyperContextMenu1" runat="server" />
	<asp:UpdatePanel ID="UpdatePanel1" runat="server">
		<ContentTemplate>
			<hc:HyperGrid ID="HyperGrid1" runat="server" CssClass="HyperGrid" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="FPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel2" runat="server">
		<ContentTemplate>
			<hc:HyperPager ID="HyperPager1" runat="server" HyperGridControl="HyperGrid1" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
