<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.ProductsFz.SetRelationByPId" %>
