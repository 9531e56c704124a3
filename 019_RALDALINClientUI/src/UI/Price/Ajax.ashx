<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Price.Ajax" %>
