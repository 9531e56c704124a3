<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Import.ajax" %>
