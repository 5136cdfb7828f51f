<%@ Control Language="C#" Inherits="SSWeb.UserControls.ImportingServerFields" AutoEventWireup="true" %>
<table id="Table1" runat="server" class="FieldTable">
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblCompressionLevel" runat="server" ResourceIDGlobal="@CompressionLevel" /></td>
		<td><asp:DropDownList ID="lstCompressionLevel" runat="server" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblIdleTimeBetweenLoops" runat="server" ResourceIDGlobal="@IdleTimeBetweenLoops" /></td>
		<td><asp:TextBox ID="txtIdleTimeBetweenLoops" runat="server" /> <evbedex:GlobalizedLabel ID="GlobalizedLabel7" runat="server" ResourceIDGlobal="@Minutes" /></td>
	</tr>
	<tr>
		<td><evbedex:GlobalizedLabel ID="lblImportTimeRange" runat="server" ResourceIDGlobal="@ImportTimeRange" /></td>
		<td><telerik:RadTimePicker ID="StartDatePicker" runat="server" /> - <telerik:RadTimePicker ID="EndDatePicker" runat="server" /></td>
	</tr>
</table>
