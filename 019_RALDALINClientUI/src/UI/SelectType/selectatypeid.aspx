<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.SelectType.selectatypeid" %>
<form id="form1" runat="server">
</form>
