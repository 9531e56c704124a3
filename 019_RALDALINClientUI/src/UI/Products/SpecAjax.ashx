<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Products.SpecAjax" %>
