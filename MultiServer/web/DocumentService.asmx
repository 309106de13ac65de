<%@ WebService Language="C#" Class="MultiServer.DocumentService" %>
