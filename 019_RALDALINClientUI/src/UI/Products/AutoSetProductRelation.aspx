<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.Products.AutoSetProductRelation" %>
<form id="form1" runat="server">
</form>
