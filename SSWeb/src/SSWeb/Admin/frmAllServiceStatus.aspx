<%@ Page Language="C#" Inherits="SSWeb.Admin.frmAllServiceStatus" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnRefresh" runat="server" ResourceIDGlobal="@Refresh" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<evbedex:CustomPageTitle ID="Custompagetitle2" runat="server" Visible="false" />
	<evbedex:HyperContextMenu ID="HyperContextMenu1" runat="server" />
	<asp:UpdatePanel ID="UpdatePanel1" runat="server">
		<ContentTemplate>
			<hc:HyperGrid ID="HyperGrid1" runat="server" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
