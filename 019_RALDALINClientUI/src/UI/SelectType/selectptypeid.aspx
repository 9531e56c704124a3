<%@ Page Language="C#" AutoEventWireup="true" Inherits="RALDALIN.Client.UI.UI.SelectType.selectptypeid" %>
<form id="form1" runat="server">
  <asp:Repeater ID="Repeater1" runat="server"></asp:Repeater>
  <input type="hidden" id="hidparentid" runat="server" />
  <asp:Button ID="selectok" runat="server" OnClick="selectok_Click" />
  <asp:Button ID="goback" runat="server" OnClick="goback_Click" />
</form>
