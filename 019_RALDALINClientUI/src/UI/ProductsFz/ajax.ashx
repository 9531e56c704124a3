<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.ProductsFz.ajax" %>
