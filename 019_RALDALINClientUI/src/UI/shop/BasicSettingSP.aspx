<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.shop.BasicSettingSP" %>
<form id="form1" runat="server">
  <input type="hidden" id="IsDtypeHidden" runat="server" />
  <input type="hidden" id="IsStypeHidden" runat="server" />
  <input type="hidden" id="IsPriceHidden" runat="server" />
  <input type="hidden" id="IsMktPriceHidden" runat="server" />
  <input type="hidden" id="IsCostPriceHidden" runat="server" />
  <input type="text" id="btypeid" runat="server" />
  <input type="hidden" id="hidbtypeid" runat="server" />
  <input type="text" id="etypeid" runat="server" />
  <input type="hidden" id="hidetypeid" runat="server" />
  <input type="text" id="ETypeName" runat="server" />
  <input type="hidden" id="hiddenETypeId" runat="server" />
  <input type="text" id="stypeid" runat="server" />
  <input type="hidden" id="hidstypeid" runat="server" />
  <input type="hidden" id="hidstype" runat="server" />
  <input type="text" id="ktypeid" runat="server" />
  <input type="hidden" id="hidktypeid" runat="server" />
  <input type="text" id="dtypeid" runat="server" />
  <input type="hidden" id="hiddtypeid" runat="server" />
  <asp:CheckBox ID="isSyncDly" runat="server" />
  <input type="text" id="ptypeid" runat="server" />
  <input type="hidden" id="hidptypeid" runat="server" />
  <label id="lable_OrderTaxType" runat="server"></label>
  <asp:CheckBox ID="isDownOrderZZHK" runat="server" />
  <select id="PriceType" runat="server"></select>
  <select id="MktPriceType" runat="server"></select>
  <select id="CostPriceType" runat="server"></select>
</form>
