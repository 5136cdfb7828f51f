<%@ Page Language="C#" Inherits="SSWeb.frmKeepAlive" AutoEventWireup="true" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
	<title></title>
</head>
<body>
	<form id="form1" runat="server">
		<asp:ScriptManager ID="ScriptManager1" runat="server" />
		<asp:UpdatePanel ID="UpdatePanel1" runat="server">
			<ContentTemplate>
				<asp:Label ID="ContentLabel" runat="server" />
				<asp:LinkButton ID="lnkRefresh" runat="server" />
			</ContentTemplate>
		</asp:UpdatePanel>
	</form>
	<script type="text/javascript">
		// An async postback every five minutes keeps the session alive and checks for reminders.
		setInterval(function () { __doPostBack('<%= lnkRefresh.UniqueID %>', ''); }, 300000);
	</script>
</body>
</html>
