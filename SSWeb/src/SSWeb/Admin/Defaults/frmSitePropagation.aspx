<%@ Page Language="C#" Inherits="SSWeb.Admin.Defaults.frmSitePropagation" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@Tab_Options" />
		<telerik:Tab ID="Tab2" runat="server" Text="@Tab_AutoDeletion" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<telerik:RadMultiPage ID="MP1" runat="server">
		<telerik:PageView ID="pvOptions" runat="server">
			<asp:UpdatePanel ID="UpdatePanel2" runat="server"><ContentTemplate>
				<table id="tblAdministraativeEmails" runat="server" class="FormTable">
					<tr><td><asp:CheckBox ID="chkSmarterLogDir" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkDefaultDocuments" runat="server" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
		<telerik:PageView ID="pvAutoDeletion" runat="server">
			<asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
				<table id="tblOptions" runat="server" class="FormTable">
					<tr><td><asp:CheckBox ID="chkSmarterLog" runat="server" /></td></tr>
					<tr><td><asp:CheckBox ID="chkOriginalLog" runat="server" /></td></tr>
				</table>
			</ContentTemplate></asp:UpdatePanel>
		</telerik:PageView>
	</telerik:RadMultiPage>
</asp:Content>
