<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.sys.ajax" %>
