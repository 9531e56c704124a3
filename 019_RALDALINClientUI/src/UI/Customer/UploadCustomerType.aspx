<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.Customer.UploadCustomerType" %>
<form id="form1" runat="server">
</form>
