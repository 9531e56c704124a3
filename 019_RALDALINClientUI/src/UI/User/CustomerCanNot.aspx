<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.User.CustomerCanNot" %>
<%@ Register TagPrefix="uc" TagName="noneSync" Src="~/UI/master/noneSync.ascx" %>
<uc:noneSync ID="noneSync" runat="server" />
