<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.Upload.SELDAZO.Buy.SuccessList" %>
