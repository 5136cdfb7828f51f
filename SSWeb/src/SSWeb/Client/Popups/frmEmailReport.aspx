<%@ Page Language="C#" Inherits="SSWeb.Client.Popups.frmEmailReport" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSend" runat="server" ResourceIDGlobal="@Send" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="window.close(); return false;" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<asp:UpdatePanel ID="Update1" runat="server">
		<ContentTemplate>
			<table class="FormTable">
				<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDPage="To" /></td><td><asp:TextBox ID="txtTo" runat="server" Columns="40" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDPage="CC" /></td><td><asp:TextBox ID="txtCC" runat="server" Columns="40" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="lblSubjectEmail" runat="server" ResourceIDPage="Subject" /></td><td><asp:TextBox ID="txtSubject" runat="server" Columns="40" /></td></tr>
				<tr><td><evbedex:GlobalizedLabel ID="lblEmailFormat" runat="server" ResourceIDPage="EmailFormat" /></td><td><asp:DropDownList ID="lstEmailFormat" runat="server" AutoPostBack="true" /> <evbedex:GlobalizedCheckbox ID="chkCharts" runat="server" ResourceIDPage="ShowCharts" Checked="true" /></td></tr>
			</table>
		</ContentTemplate>
	</asp:UpdatePanel>
	<%-- Outside the update panel and table: Mono indents a text area's content by the nesting depth. --%>
	<div class="FormRow"><evbedex:GlobalizedLabel ID="lblMessage" runat="server" ResourceIDPage="Message" /><br /><asp:TextBox ID="txtMessage" runat="server" TextMode="MultiLine" Rows="5" Columns="50" /></div>
</asp:Content>
<asp:Content ContentPlaceHolderID="Scripts" runat="server">
	<script type="text/javascript">
		function ClosePopup() { window.close(); }
	</script>
</asp:Content>
