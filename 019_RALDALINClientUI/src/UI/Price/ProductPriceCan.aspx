<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.Price.ProductPriceCan" %>
