<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.ReturnedOrder.ajax" %>
