<%@ WebService Language="C#" Class="MultiServer.PrintService" %>
