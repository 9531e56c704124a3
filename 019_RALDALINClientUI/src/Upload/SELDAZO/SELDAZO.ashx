<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.Upload.SELDAZO.SELDAZO" %>
