<%@ Page Language="C#" Inherits="SSWeb.Admin.frmSite" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" NavigateURL="frmSites.aspx" />
	<evbedex:ButtonBarIcon ID="btnChangeServer" runat="server" ResourceIDGlobal="@ChangeServer" />
	<evbedex:ButtonBarIcon ID="btnImportSettingsFromIIS" runat="server" ResourceIDGlobal="@ImportSettingsFromIIS" />
	<%-- Hidden: the server change popup clicks it (UpdateServerPicked) to show the server picked. --%>
	<asp:UpdatePanel ID="pnlUpdate2" runat="server">
		<ContentTemplate>
			<div style="display:none"><evbedex:ButtonBarIcon ID="btnRefresh" runat="server" ResourceIDGlobal="@Refresh" /></div>
		</ContentTemplate>
	</asp:UpdatePanel>
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="Tab1" runat="server" Text="@TabSiteOptions" />
		<telerik:Tab ID="Tab2" runat="server" Text="@TabLogLocation" />
		<telerik:Tab ID="Tab3" runat="server" Text="@TabStatisticsAndExport" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<telerik:RadMultiPage ID="MP1" runat="server">
		<telerik:PageView ID="PageViewOptions" runat="server">
			<asp:UpdatePanel ID="UpdatePanel1" runat="server">
				<ContentTemplate>
					<table id="tblContent" runat="server" class="FieldTable">
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblSiteIDLabel" runat="server" ResourceIDPage="SiteID" /></td>
							<td><asp:Label ID="lblSiteId" runat="server" /><asp:TextBox ID="txtSiteId" runat="server" /></td>
						</tr>
						<tr id="trServer" runat="server">
							<td><evbedex:GlobalizedLabel ID="lblServerA" runat="server" ResourceIDPage="Server" /></td>
							<td><asp:Label ID="lblServerName" runat="server" /><asp:DropDownList ID="lstServer" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblSiteName" runat="server" ResourceIDPage="SiteName" /></td>
							<td><asp:TextBox ID="txtDomainName" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblTimeZoneLabel" runat="server" ResourceIDPage="TimeZone" /></td>
							<td><evbedex:GlobalizedLabel ID="lblTimeZone" runat="server" /><asp:DropDownList ID="lstTimeZone" runat="server" /></td>
						</tr>
						<tr>
							<td></td>
							<td><asp:CheckBox ID="chkStripAfterSemi" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblStatus" runat="server" ResourceIDPage="Status" /></td>
							<td><asp:DropDownList ID="lstStatus" runat="server" /></td>
						</tr>
					</table>
					<table id="tblAdminCreate" runat="server" class="FieldTable">
						<tr>
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel12" runat="server" ResourceIDPage="AdminUsername" /></td>
							<td><evbedex:ValidatedTextBox ID="txtAdminNewUserName" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel13" runat="server" ResourceIDPage="AdminPassword" /></td>
							<td><evbedex:ValidatedTextBox ID="txtAdminNewPassword" runat="server" TextMode="Password" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="GlobalizedLabel14" runat="server" ResourceIDPage="AdminFullName" /></td>
							<td><asp:TextBox ID="txtAdminNewFullName" runat="server" /></td>
						</tr>
					</table>
					<table id="tblAdminChange" runat="server" class="FieldTable">
						<tr>
							<td><asp:RadioButton ID="rbUseExistingUser" runat="server" GroupName="SiteAdmin" Checked="true" /></td>
							<td><asp:DropDownList ID="lstSiteAdmin" runat="server" /></td>
						</tr>
						<tr>
							<td colspan="2"><asp:RadioButton ID="rbCreatePrimaryUser" runat="server" GroupName="SiteAdmin" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblUsernameA" runat="server" ResourceIDPage="AdminUsername" /></td>
							<td><asp:TextBox ID="txtAdminEditUserName" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblPasswordA" runat="server" ResourceIDPage="AdminPassword" /></td>
							<td><asp:TextBox ID="txtAdminEditPassword" runat="server" TextMode="Password" /></td>
						</tr>
					</table>
				</ContentTemplate>
			</asp:UpdatePanel>
			<%-- Outside update panels and server tables: Mono indents a text area's content by the nesting depth, and the tabs would be posted back. --%>
			<div class="FormRow"><evbedex:GlobalizedLabel ID="lblDefaultDocuments" runat="server" ResourceIDPage="DefaultDocuments" /><br /><asp:TextBox ID="txtDefaultDocument" runat="server" TextMode="MultiLine" Rows="4" Columns="40" /></div>
		</telerik:PageView>
		<telerik:PageView ID="PageViewLogLocation" runat="server">
			<asp:UpdatePanel ID="UP1" runat="server">
				<ContentTemplate>
					<table class="FieldTable">
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblLogLocation" runat="server" ResourceIDPage="LogLocation" /></td>
							<td><asp:DropDownList ID="lstLogLocation" runat="server" onchange="ShowHideLogSettings();" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblLogWildCard" runat="server" ResourceIDPage="LogWildcard" /></td>
							<td><asp:TextBox ID="txtWildcard" runat="server" Text="*.log" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblLogFormat" runat="server" ResourceIDPage="LogFormat" /></td>
							<td><asp:DropDownList ID="lstLogFormat" runat="server" /></td>
						</tr>
					</table>
					<table id="tblLogPath" runat="server" class="FieldTable">
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblFullPath" runat="server" ResourceIDPage="LogFolder" /></td>
							<td>
								<asp:TextBox ID="txtLogFileDirectory" runat="server" />
								<input type="button" value="<%= PageString("Browse") %>" onclick="BrowseServer('<%= txtLogFileDirectory.ClientID %>');" />
								<asp:TextBox ID="txtImportedSettingsFromIIS" runat="server" TextMode="MultiLine" style="display:none" />
							</td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblAutoDeletion" runat="server" ResourceIDPage="LogAutoDeletion" /></td>
							<td><asp:DropDownList ID="lstDefaultLogFileDays" runat="server" /></td>
						</tr>
					</table>
					<table id="tblFtp" runat="server" class="FieldTable">
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblServer" runat="server" ResourceIDPage="FtpServer" /></td>
							<td><asp:TextBox ID="txtFtpServer" runat="server" /> <asp:Button ID="btnFtpTestButton" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblPort" runat="server" ResourceIDPage="FtpPort" /></td>
							<td><asp:TextBox ID="txtFtpPort" runat="server" Text="21" /> <evbedex:GlobalizedCheckbox ID="chkFtpSupportsResume" runat="server" ResourceIDPage="FtpSupportsResume" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblUserName" runat="server" ResourceIDPage="FtpUsername" /></td>
							<td><asp:TextBox ID="txtFtpUsername" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblPassword" runat="server" ResourceIDPage="FtpPassword" /></td>
							<td><asp:TextBox ID="txtFtpPassword" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblDirectory" runat="server" ResourceIDPage="FtpFolder" /></td>
							<td>
								<asp:TextBox ID="txtFtpDirectory" runat="server" />
								<input type="button" value="<%= PageString("Browse") %>" onclick="BrowseFtp();" />
							</td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblInterval" runat="server" ResourceIDPage="FtpInterval" /></td>
							<td><asp:DropDownList ID="lstFtpInterval" runat="server" /></td>
						</tr>
					</table>
				</ContentTemplate>
			</asp:UpdatePanel>
		</telerik:PageView>
		<telerik:PageView ID="PageViewLogOptions" runat="server">
			<asp:UpdatePanel ID="UpdatePanel2" runat="server">
				<ContentTemplate>
					<table id="Table2" runat="server" class="FieldTable">
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblSmarterLogPath" runat="server" ResourceIDPage="SmarterLogFolder" /></td>
							<td>
								<asp:TextBox ID="txtSmarterLogDirectory" runat="server" />
								<input type="button" value="<%= PageString("Browse") %>" onclick="BrowseServer('<%= txtSmarterLogDirectory.ClientID %>');" />
							</td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblAutoDeletionLabel" runat="server" ResourceIDPage="SmarterLogAutoDeletion" /></td>
							<td><asp:DropDownList ID="lstMonthsToKeepSmStats" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblExportDirectory" runat="server" ResourceIDPage="ExportFolder" /></td>
							<td><asp:TextBox ID="txtExportLogDirectory" runat="server" /></td>
						</tr>
						<tr>
							<td><evbedex:GlobalizedLabel ID="lblExportUrl" runat="server" ResourceIDPage="ExportUrl" /></td>
							<td><asp:TextBox ID="txtLogFileExportLocURL" runat="server" /></td>
						</tr>
					</table>
				</ContentTemplate>
			</asp:UpdatePanel>
		</telerik:PageView>
	</telerik:RadMultiPage>
	<%-- Outside the update panels: the settings of the IIS site picked fill fields of two tabs. --%>
	<asp:Button ID="btnApplyIISImportSettings" runat="server" style="display:none" />
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		// The log location drop-down shows either the local folder or the FTP fields.
		function ShowHideLogSettings()
		{
			var ftp = document.getElementById('<%= lstLogLocation.ClientID %>').value == 'FTP';
			document.getElementById('<%= tblLogPath.ClientID %>').style.display = ftp ? 'none' : '';
			document.getElementById('<%= tblFtp.ClientID %>').style.display = ftp ? '' : 'none';
		}

		// Popups (ShowGenericRadWindow) hand their choice back here: the server picked (frmServerChange), a folder
		// (frmRemoteFileBrowser, frmFtpFileBrowser) or an IIS site (frmPopupIISSiteList).
		function ServerPicked() { <%= UpdateServerPicked %>; }

		var BrowseField = null;
		function FolderPicked(path) { document.getElementById(BrowseField).value = path; }

		function BrowseServer(field)
		{
			BrowseField = field;
			var list = document.getElementById('<%= lstServer.ClientID %>');
			ShowGenericRadWindow('Popups/frmRemoteFileBrowser.aspx?serverId=' + (list ? list.value : '<%= EditServerId %>'), 450, 400);
		}

		// The FTP password is posted into the popup, not put in its URL.
		function BrowseFtp()
		{
			BrowseField = '<%= txtFtpDirectory.ClientID %>';
			var v = function (id) { return encodeURIComponent(document.getElementById(id).value); };
			ShowGenericRadWindow('about:blank', 450, 400);
			var form = document.createElement('form');
			form.method = 'post';
			form.target = 'GenericRadWindowFrame';
			form.action = 'Popups/frmFtpFileBrowser.aspx?server=' + v('<%= txtFtpServer.ClientID %>') + '&port=' + v('<%= txtFtpPort.ClientID %>')
				+ '&username=' + v('<%= txtFtpUsername.ClientID %>') + '&WildCard=' + v('<%= txtWildcard.ClientID %>');
			form.innerHTML = '<input type="hidden" name="Password" />';
			form.firstChild.value = document.getElementById('<%= txtFtpPassword.ClientID %>').value;
			document.body.appendChild(form);
			form.submit();
			document.body.removeChild(form);
		}

		function IISSettingsImportPopup(serverId)
		{
			ShowGenericRadWindow('Popups/frmPopupIISSiteList.aspx?serverId=' + serverId, 400, 400);
		}

		function IISSitePicked(settings)
		{
			document.getElementById('<%= txtImportedSettingsFromIIS.ClientID %>').value = settings;
			<%= ImportSettingsFromIISPostBackScript %>;
		}
	</script>
</asp:Content>
