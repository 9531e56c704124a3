<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Buy.ajax" %>
