<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Member.ajax" %>
