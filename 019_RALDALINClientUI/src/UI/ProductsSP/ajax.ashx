<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.ProductsSP.ajax" %>
