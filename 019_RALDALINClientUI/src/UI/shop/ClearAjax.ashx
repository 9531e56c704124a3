<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.shop.ClearAjax" %>
