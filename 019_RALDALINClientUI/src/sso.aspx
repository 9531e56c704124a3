<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.sso" %>
<form id="form1" runat="server">
</form>
