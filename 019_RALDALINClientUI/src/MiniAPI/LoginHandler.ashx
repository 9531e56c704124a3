<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.MiniAPI.LoginHandler" %>
