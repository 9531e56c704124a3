<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.Customer.ajax" %>
