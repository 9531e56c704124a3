<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.UpOrder.ajax" %>
