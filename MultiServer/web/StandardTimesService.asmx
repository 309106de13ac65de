<%@ WebService Language="C#" Class="MultiServer.StandardTimesService" %>
