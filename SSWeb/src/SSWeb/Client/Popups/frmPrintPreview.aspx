<%@ Page Language="C#" Inherits="SSWeb.Client.Popups.frmPrintPreview" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title></title>
</head>
<body class="PrintBody">
	<form id="form1" runat="server">
		<asp:ScriptManager ID="ScriptManager1" runat="server" />
		<asp:UpdatePanel ID="UpdatePanel1" runat="server">
			<ContentTemplate>
				<%-- After the print dialog, the timer's postback closes the window. --%>
				<asp:Timer ID="tmr1" runat="server" Interval="2000" />
				<asp:Literal ID="litReport" runat="server" />
			</ContentTemplate>
		</asp:UpdatePanel>
	</form>
</body>
</html>
