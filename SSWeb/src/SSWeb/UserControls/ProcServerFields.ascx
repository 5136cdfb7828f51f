<%@ Control Language="C#" Inherits="SSWeb.UserControls.ProcServerFields" AutoEventWireup="true" %>
<table id="tblOptions" runat="server" class="FieldTable">
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblSessionTimeout" runat="server" ResourceIDGlobal="@SessionTimeout" /></td>
		<td><asp:TextBox ID="txtSessionTimeout" runat="server" /> <evbedex:GlobalizedLabel ID="lblDSTO" runat="server" ResourceIDGlobal="@Minutes" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblMaxSessions" runat="server" ResourceIDGlobal="@MaxSessionsPerSite" /></td>
		<td><asp:TextBox ID="txtMaxSessions" runat="server" /> <evbedex:GlobalizedLabel ID="lblDMS" runat="server" ResourceIDGlobal="@Sessions" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblReaderTimeSlice" runat="server" ResourceIDGlobal="@ReaderTimeSlice" /></td>
		<td><asp:TextBox ID="txtReaderTimeSlice" runat="server" /> <evbedex:GlobalizedLabel ID="GlobalizedLabel1" runat="server" ResourceIDGlobal="@Seconds" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblReaderThreads" runat="server" ResourceIDGlobal="@ReaderThreads" /></td>
		<td><asp:TextBox ID="txtReaderThreads" runat="server" /> <evbedex:GlobalizedLabel ID="GlobalizedLabel2" runat="server" ResourceIDGlobal="@Threads" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblBasePriority" runat="server" ResourceIDGlobal="@BasePriority" /></td>
		<td><asp:DropDownList ID="lstBasePriority" runat="server" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblRowsBeforeSleep" runat="server" ResourceIDGlobal="@RowsBeforeSleep" /></td>
		<td><asp:TextBox ID="txtRowsBeforeSleep" runat="server" /> <evbedex:GlobalizedLabel ID="GlobalizedLabel3" runat="server" ResourceIDGlobal="@Rows" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblRowSleepTime" runat="server" ResourceIDGlobal="@RowSleepTime" /></td>
		<td><asp:TextBox ID="txtRowSleepTime" runat="server" /> <evbedex:GlobalizedLabel ID="GlobalizedLabel4" runat="server" ResourceIDGlobal="@Milliseconds" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblDebugLevel" runat="server" ResourceIDGlobal="@DebugLevel" /></td>
		<td><asp:TextBox ID="txtDebugLevel" runat="server" /> <evbedex:GlobalizedLabel ID="GlobalizedLabel5" runat="server" ResourceIDGlobal="@DebugLevelRange" /></td>
	</tr>
</table>
