<%@ Page Language="C#" Inherits="SSWeb.Client.frmUsers" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<table>
		<tr>
			<td><evbedex:ButtonBarIcon ID="btnAdd" runat="server" ResourceIDGlobal="@Add" NavigateURL="frmUser.aspx" /></td>
			<td><evbedex:ButtonBarEditIcon ID="btnEdit" runat="server" HyperGridControl="HyperGrid1" /></td>
			<td><evbedex:ButtonBarDeleteIcon ID="btnDelete" runat="server" HyperGridControl="HyperGrid1" /></td>
		</tr>
	</table>
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnShowHideSearchBar" runat="server" ResourceIDGlobal="@Search" RegisterForToggleSearch="true" />
</asp:Content>
<asp:Content ContentPlaceHolderID="SPH" runat="server">
	<table>
		<tr>
			<td><evbedex:GlobalizedLabel ID="lblSearch" runat="server" ResourceIDGlobal="@Search" /></td>
			<td><asp:TextBox ID="txtSearchString" runat="server" /></td>
			<td><evbedex:ButtonBarIcon ID="btnGo" runat="server" ResourceIDGlobal="@Go" /></td>
			<td><evbedex:ButtonBarIcon ID="btnClear" runat="server" ResourceIDGlobal="@Clear" /></td>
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
	<asp:UpdatePanel ID="UpdatePanel3" runat="server">
		<ContentTemplate>
			<asp:Label ID="CounterLabel" runat="server" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// Enter in the search box runs the search.
		function EnterHandler(e, action)
		{
			if ((e.which || e.keyCode) == 13) { action(); return false; }
			return true;
		}
	</script>
</asp:Content>
