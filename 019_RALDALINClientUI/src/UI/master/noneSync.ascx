<%@ Control Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.master.noneSync" %>
