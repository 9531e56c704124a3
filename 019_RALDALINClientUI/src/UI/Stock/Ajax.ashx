<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Stock.Ajax" %>
