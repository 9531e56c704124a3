<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.RefundBill.ajax" %>
