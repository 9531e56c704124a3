<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.shop.BasicSettingQF" %>
<%@ Register TagPrefix="uc" TagName="syncitem" Src="~/UI/shop/syncitem.ascx" %>
<form id="form1" runat="server">
  <input type="text" id="btypeid" runat="server" />
  <input type="text" id="etypeid" runat="server" />
  <input type="text" id="ptypeid" runat="server" />
  <input type="hidden" id="hidptypeid" runat="server" />
  <uc:syncitem ID="csyncitem" runat="server" />
</form>
