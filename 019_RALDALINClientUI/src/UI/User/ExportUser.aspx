<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.User.ExportUser" %>
<form id="form1" runat="server">
</form>
