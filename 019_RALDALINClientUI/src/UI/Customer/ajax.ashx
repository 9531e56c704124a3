<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Customer.ajax" %>
