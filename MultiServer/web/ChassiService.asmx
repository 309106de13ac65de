<%@ WebService Language="C#" Class="MultiServer.ChassiService" %>
