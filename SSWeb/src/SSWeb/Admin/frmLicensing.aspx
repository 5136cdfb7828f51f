<%@ Page Language="C#" Inherits="SSWeb.Admin.frmLicensing" MasterPageFile="~/MasterPages/Dummy.Master" AutoEventWireup="false" %>
<asp:Content ContentPlaceHolderID="BPH" runat="server">
	<evbedex:ButtonBarIcon ID="ActivateImageButton" runat="server" ResourceIDGlobal="ButtonBar_Activate" />
	<evbedex:ButtonBarIcon ID="ReactivateImageButton" runat="server" ResourceIDGlobal="ButtonBar_Reactivate" />
	<evbedex:ButtonBarIcon ID="ActivateNowGoButton" runat="server" ResourceIDGlobal="@Next" />
	<evbedex:ButtonBarIcon ID="ActivateNowCancelButton" runat="server" ResourceIDGlobal="@Cancel" />
</asp:Content>
<asp:Content ContentPlaceHolderID="MPH" runat="server">
	<table id="ShowLicensePaidVersionTable" runat="server" class="FormTable">
		<tr id="BetaArea" runat="server" visible="false"><td><evbedex:GlobalizedLabel ID="lblBetaStatus" runat="server" ResourceIDGlobal="@Beta" /></td><td><asp:Label ID="lblBeta" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblLicenseKeyA" runat="server" ResourceIDPage="LicenseKey" /></td><td><asp:Label ID="lblLicenseKey" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblProductEditionA" runat="server" ResourceIDPage="ProductEdition" /></td><td><asp:Label ID="lblProductEdition" runat="server" /></td></tr>
		<tr id="trExpires" runat="server"><td><evbedex:GlobalizedLabel ID="lblExpiresA" runat="server" ResourceIDPage="Expires" /></td><td><asp:Label ID="lblExpires" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblStatusA" runat="server" ResourceIDPage="Status" /></td><td><asp:Label ID="lblStatus" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblTypeA" runat="server" ResourceIDPage="LicenseType" /></td><td><asp:Label ID="lblType" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblLimitsA" runat="server" ResourceIDPage="Limits" /></td><td><asp:Label ID="lblLimits" runat="server" /></td></tr>
	</table>
	<table id="ActivateNowTable" runat="server" class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="lblLicenseKeyLabel" runat="server" ResourceIDPage="LicenseKey" /></td><td><asp:TextBox ID="txtLKey" runat="server" Columns="50" /></td></tr>
	</table>
	<table id="ActivateNowTablePassword" runat="server" class="FormTable">
		<tr><td><evbedex:GlobalizedLabel ID="lblEmailAddressA" runat="server" ResourceIDPage="EmailAddress" /></td><td><asp:TextBox ID="txtEAddress" runat="server" /></td></tr>
		<tr><td><evbedex:GlobalizedLabel ID="lblPassword" runat="server" ResourceIDGlobal="@Password" /></td><td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" /></td></tr>
	</table>
</asp:Content>
