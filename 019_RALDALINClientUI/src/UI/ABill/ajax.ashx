<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.ABill.ajax" %>
