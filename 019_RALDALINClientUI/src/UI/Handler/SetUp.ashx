<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Handler.SetUp" %>
