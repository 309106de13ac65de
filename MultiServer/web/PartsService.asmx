<%@ WebService Language="C#" Class="MultiServer.PartsService" %>
