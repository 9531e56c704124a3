<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.Products.AutoSetProductRelationFZ" %>
<form id="form1" runat="server">
</form>
