<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.User.MultiAjax" %>
