<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.User.AutoSetCustomerRelationShop" %>
<form id="form1" runat="server">
</form>
