<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.notice.cm" %>
