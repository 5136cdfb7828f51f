<%@ Page Language="C#" Inherits="SSWeb.Client.frmFilterSets" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<table>
		<tr>
			<td><evbedex:ButtonBarIcon ID="btnAdd" runat="server" ResourceIDGlobal="@Add" /></td>
			<td><evbedex:ButtonBarEditIcon ID="btnEdit" runat="server" HyperGridControl="HyperGrid1" /></td>
			<td><evbedex:ButtonBarDeleteIcon ID="btnDelete" runat="server" HyperGridControl="HyperGrid1" /></td>
		</tr>
	</table>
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
