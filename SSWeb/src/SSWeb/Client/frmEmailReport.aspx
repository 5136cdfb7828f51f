<%@ Page Language="C#" Inherits="SSWeb.Client.frmEmailReport" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="btnSave" runat="server" ResourceIDGlobal="@Save" />
	<evbedex:ButtonBarIcon ID="btnCancel" runat="server" ResourceIDGlobal="@Cancel" />
</asp:Content>
<asp:Content ContentPlaceHolderID="TPH" runat="server">
	<telerik:RadTabStrip ID="TabStrip" runat="server">
		<telerik:Tab ID="tabRequired" runat="server" Text="@TabRequired" />
		<telerik:Tab ID="tabOptional" runat="server" Text="@TabOptional" />
	</telerik:RadTabStrip>
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<%-- Outside update panels and server tables: Mono indents a text area's content by the nesting depth, and the tabs would be posted back. --%>
			<telerik:RadMultiPage ID="MP1" runat="server">
				<telerik:PageView ID="pvRequired" runat="server">
					<asp:UpdatePanel ID="pnlUpdate" runat="server"><ContentTemplate>
					<table id="tblOptions" runat="server" class="FormTable">
						<tr><td><evbedex:GlobalizedLabel ID="lblReports" runat="server" ResourceIDPage="Report" /></td><td><asp:DropDownList ID="lstReports" runat="server" /></td></tr>
						<tr><td><evbedex:GlobalizedLabel ID="lblFrequency" runat="server" ResourceIDGlobal="@Frequency" /></td><td><asp:DropDownList ID="lstFrequency" runat="server" /></td></tr>
						<tr><td><evbedex:GlobalizedLabel ID="lblto" runat="server" ResourceIDPage="To" /></td><td><asp:TextBox ID="txtTo" runat="server" /></td></tr>
					</table>
					</ContentTemplate></asp:UpdatePanel>
				</telerik:PageView>
				<telerik:PageView ID="pvOptional" runat="server">
					<table id="Table1" runat="server" class="FormTable">
						<tr><td><evbedex:GlobalizedLabel ID="lblCC" runat="server" ResourceIDPage="CC" /></td><td><asp:TextBox ID="txtCC" runat="server" /></td></tr>
						<tr><td><evbedex:GlobalizedLabel ID="lblSubject" runat="server" ResourceIDPage="Subject" /></td><td><asp:TextBox ID="txtSubject" runat="server" /></td></tr>
					</table>
					<table class="FormTable">
						<tr><td><evbedex:GlobalizedLabel ID="lblMessage" runat="server" ResourceIDGlobal="@Message" /></td><td><asp:TextBox ID="txtMessage" runat="server" TextMode="MultiLine" Rows="4" /></td></tr>
						<tr><td><evbedex:GlobalizedLabel ID="lblEmailFormat" runat="server" ResourceIDPage="EmailFormat" /></td><td><asp:DropDownList ID="lstEmailFormat" runat="server" /></td></tr>
						<tr><td></td><td><evbedex:GlobalizedCheckbox ID="chkCharts" runat="server" ResourceIDPage="IncludeCharts" /></td></tr>
					</table>
				</telerik:PageView>
			</telerik:RadMultiPage>
</asp:Content>
