<%@ Page Language="C#" Inherits="SSWeb.Admin.frmSites" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<asp:UpdatePanel ID="UpdatePanel4" runat="server">
		<ContentTemplate>
			<table>
				<tr>
					<td><evbedex:ButtonBarIcon ID="btnAdd" runat="server" ResourceIDGlobal="@Add" NavigateURL="frmSite.aspx" /></td>
					<td><evbedex:ButtonBarEditIcon ID="btnEdit" runat="server" HyperGridControl="HyperGrid1" /></td>
					<td><evbedex:ButtonBarIcon ID="btnDelete" runat="server" ResourceIDGlobal="@Delete" /></td>
					<td>
						<telerik:RadMenu ID="mnuAction" runat="server">
							<telerik:RadMenuItem ID="ActionsMenu" runat="server" Text="@Actions" PostBack="false" />
						</telerik:RadMenu>
					</td>
					<td>
						<telerik:RadMenu ID="ImpersonateMenu" runat="server">
							<telerik:RadMenuItem ID="RadMenuItem1" runat="server" Text="@LogInAs" PostBack="false">
								<telerik:RadMenuItem ID="RadMenuItem5" runat="server" Text="@LogInAsSite" ClientSideCommand="ImpersonateSite(false);" />
								<telerik:RadMenuItem ID="RadMenuItem6" runat="server" Text="@LogInAsUser" ClientSideCommand="ImpersonateSite(true);" />
							</telerik:RadMenuItem>
						</telerik:RadMenu>
					</td>
				</tr>
			</table>
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="BrPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnRefresh" runat="server" ResourceIDGlobal="@Refresh" />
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
			<hc:HyperGrid ID="HyperGrid1" runat="server" CssClass="HyperGrid" DeleteKeyCallback="DeleteSites" />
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
			<asp:Label ID="lblSiteCounter" runat="server" />
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The page's script asks for each listed site's status (SiteInfoLookup) and fills its cells.
		function SiteInfoCallback(ids)
		{
			if (ids.length == 0)
				return;
			PageMethods.SiteInfoLookup(ids, function (list)
			{
				for (var i = 0; i < list.length; i++)
				{
					var currently = document.getElementById('spnCurrently' + list[i].siteId);
					var status = document.getElementById('spnCurrentState' + list[i].siteId);
					if (currently)
						currently.innerHTML = list[i].currently;
					if (status)
						status.innerHTML = list[i].status;
				}
			});
		}

		// Popups opened from this page call it when they are done.
		function RefreshGrid()
		{
			<%= ReprocessPostbackScript %>;
		}

		function DeleteSites()
		{
			<%= Delete %>;
		}

		// Log in as the selected site's owner (a new window), or as a user of it chosen in a popup.
		function ImpersonateSite(selectUser)
		{
			var rows = self.<%= HyperGrid1.ClientID %> ? <%= HyperGrid1.ClientID %>.GetSelectedRows() : [];
			if (rows.length != 1)
			{
				ShowAlertWindow(rows.length == 0 ? '<%= SelectOneItem %>' : '<%= NoMultipleItems %>');
				return;
			}
			var url = '<%= VPath %>Admin/Popups/frmImpersonateUser.aspx?siteId=' + rows[0].getAttribute('data-id');
			if (selectUser)
				ShowGenericRadWindow(url + '&SelectUser=true', 150, 350);
			else
				window.open(url, '_blank');
		}
	</script>
</asp:Content>
