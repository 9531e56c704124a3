<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.Upload.SELDAZO.SELDAZOBasicSetting" %>
<form id="form1" runat="server">
</form>
