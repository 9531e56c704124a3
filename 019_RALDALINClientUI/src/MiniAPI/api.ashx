<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.MiniAPI.api" %>
