<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.Customer.wlz" %>
