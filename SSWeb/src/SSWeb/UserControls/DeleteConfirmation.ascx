<%@ Control Language="C#" Inherits="SSWeb.UserControls.DeleteConfirmation" AutoEventWireup="true" %>
<div class="ConfirmHeader"><asp:Literal ID="HeaderText" runat="server" /></div>
<div class="ConfirmText">
	<asp:Literal ID="ConfirmDeleteText" runat="server" />
	<div style="display:none"><asp:Literal ID="ConfirmDeleteAll" runat="server" /></div>
	<div style="display:none"><asp:Literal ID="ConfirmPurgeAll" runat="server" /></div>
</div>
<div id="Button" runat="server" class="PopupButtonBar">
	<evbedex:ButtonBarIcon ID="SaveButton" runat="server" ResourceIDGlobal="@OK" ClientSideScriptOnClick="ConfirmOK()" />
	<evbedex:ButtonBarIcon ID="CancelButton" runat="server" ResourceIDGlobal="@Cancel" ClientSideScriptOnClick="ConfirmCancel()" />
</div>
