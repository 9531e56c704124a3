<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Payment.ajax" %>
