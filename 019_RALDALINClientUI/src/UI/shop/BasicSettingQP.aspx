<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.shop.BasicSettingQP" %>
<%@ Register TagPrefix="uc" TagName="syncitem" Src="~/UI/shop/syncitem.ascx" %>
<form id="form1" runat="server">
  <uc:syncitem ID="csyncitem" runat="server" />
</form>
