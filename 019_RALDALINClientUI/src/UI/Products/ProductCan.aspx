<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.Products.ProductCan" %>
<%@ Register TagPrefix="uc" TagName="noneSync" Src="~/UI/master/noneSync.ascx" %>
<uc:noneSync ID="noneSync" runat="server" />
