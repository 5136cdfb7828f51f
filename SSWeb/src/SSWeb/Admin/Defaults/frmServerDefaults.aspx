<%@ Page Language="C#" Inherits="SSWeb.Admin.Defaults.frmServerDefaults" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<%@ Register TagPrefix="uc" TagName="ImportingServerFields" Src="~/UserControls/ServerSettings.ascx" %>
<%@ Register TagPrefix="uc" TagName="ProcServerFields" Src="~/UserControls/ProcServerFields.ascx" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@Importing" />
		<telerik:Tab ID="Tab2" runat="server" Text="@Processing" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
		<telerik:RadMultiPage ID="MP1" runat="server">
			<telerik:PageView ID="pvImporting" runat="server"><uc:ImportingServerFields ID="ImportingServerFields1" runat="server" /></telerik:PageView>
			<telerik:PageView ID="pvProcessing" runat="server"><uc:ProcServerFields ID="ProcServerFields1" runat="server" /></telerik:PageView>
		</telerik:RadMultiPage>
	</ContentTemplate></asp:UpdatePanel>
</asp:Content>
