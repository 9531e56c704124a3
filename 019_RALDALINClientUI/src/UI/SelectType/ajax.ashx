<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.SelectType.ajax" %>
