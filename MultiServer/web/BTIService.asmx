<%@ WebService Language="C#" Class="MultiServer.BTIService" %>
