<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.API.API" %>
