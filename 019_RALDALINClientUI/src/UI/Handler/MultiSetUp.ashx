<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Handler.MultiSetUp" %>
