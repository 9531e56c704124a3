<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Price.MultiAjax" %>
