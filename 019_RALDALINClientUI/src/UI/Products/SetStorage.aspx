<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.Products.SetStorage" %>
<select id="StypeType" runat="server"></select>
