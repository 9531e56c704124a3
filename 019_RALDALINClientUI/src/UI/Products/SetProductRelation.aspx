<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.Products.SetProductRelation" %>
<form id="form1" runat="server">
</form>
