<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.Price.ExportProductPrice" %>
<form id="form1" runat="server">
</form>
