<%@ Page Language="C#" Inherits="SSWeb.Client.frmImportFilter" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UP1" runat="server">
		<ContentTemplate>
			<table class="FormTable">
				<tr><td><evbedex:GlobalizedLabel ID="lblType" runat="server" ResourceIDGlobal="@Type" /></td><td><asp:DropDownList ID="lstType" runat="server" AutoPostBack="true" /></td></tr>
				<tr id="trIPAddress" runat="server"><td><evbedex:GlobalizedLabel ID="lblIPAddress" runat="server" ResourceIDPage="IPAddress" /></td><td><asp:TextBox ID="txtIPAddress" runat="server" /></td></tr>
				<tr id="IPRange" runat="server"><td><evbedex:GlobalizedLabel ID="lblIPRange" runat="server" ResourceIDPage="IPRange" /></td><td><asp:TextBox ID="txtStartIPRange" runat="server" /> - <asp:TextBox ID="txtEndIPRange" runat="server" /></td></tr>
				<tr id="PathAndFileName" runat="server"><td><evbedex:GlobalizedLabel ID="lblPathAndFileName" runat="server" ResourceIDPage="PathAndFileName" /></td><td><asp:TextBox ID="txtPathAndFileName" runat="server" /></td></tr>
				<tr id="Directory" runat="server"><td><evbedex:GlobalizedLabel ID="lblDirectory" runat="server" ResourceIDPage="Directory" /></td><td><asp:TextBox ID="txtDirectory" runat="server" /></td></tr>
				<tr id="HostHeader" runat="server"><td><evbedex:GlobalizedLabel ID="lblHostHeader" runat="server" ResourceIDPage="HostHeader" /></td><td><asp:TextBox ID="txtHostHeader" runat="server" /></td></tr>
			</table>
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
