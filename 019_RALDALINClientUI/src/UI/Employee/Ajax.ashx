<%@ WebHandler Language="C#" Class="RALDALIN.Client.UI.UI.Employee.Ajax" %>
