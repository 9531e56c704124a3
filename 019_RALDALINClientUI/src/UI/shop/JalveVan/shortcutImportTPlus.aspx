<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.shop.JalveVan.shortcutImportTPlus" %>
<form id="form1" runat="server">
  <asp:CheckBox ID="isSyncProduct" runat="server" />
  <asp:CheckBox ID="isSyncStorage" runat="server" />
  <asp:CheckBox ID="isSyncStock" runat="server" />
  <asp:CheckBox ID="isSyncCustomer" runat="server" />
  <asp:CheckBox ID="isSyncSupplier" runat="server" />
  <asp:CheckBox ID="isSyncEmployee" runat="server" />
  <asp:CheckBox ID="isSyncPriceTrace" runat="server" />
  <select id="PriceType" runat="server"></select>
  <select id="MktPriceType" runat="server"></select>
  <select id="CostPriceType" runat="server"></select>
</form>
