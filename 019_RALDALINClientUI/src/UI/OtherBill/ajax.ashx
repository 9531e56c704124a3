<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.OtherBill.ajax" %>
