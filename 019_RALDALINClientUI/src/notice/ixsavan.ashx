<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.notice.ixsavan" %>
