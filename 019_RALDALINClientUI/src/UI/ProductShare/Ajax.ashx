<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.ProductShare.Ajax" %>
