<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Order.ajax" %>
