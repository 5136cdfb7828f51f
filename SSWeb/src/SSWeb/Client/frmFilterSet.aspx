<%@ Page Language="C#" Inherits="SSWeb.Client.frmFilterSet" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel2" runat="server">
		<ContentTemplate>
			<table id="tblFilterSet" runat="server" class="FormTable">
				<tr><td><evbedex:GlobalizedLabel ID="lblName" runat="server" ResourceIDGlobal="@Name" /></td><td><asp:TextBox ID="txtName" runat="server" /></td></tr>
			</table>
		</ContentTemplate>
	</asp:UpdatePanel>
	<%-- Outside update panels and server tables: Mono indents a text area's content by the nesting depth, and the tabs would be posted back. --%>
	<table class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="lblFilters" runat="server" ResourceIDPage="Filters" /></td><td><asp:TextBox ID="txtFilters" runat="server" TextMode="MultiLine" Rows="8" Columns="50" /></td></tr>
		<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkSetAsDefault" runat="server" ResourceIDPage="SetAsDefault" /></td></tr>
	</table>
</asp:Content>
