<%@ Application Language="C#" Inherits="RALDALIN.Client.UI.Global" %>
