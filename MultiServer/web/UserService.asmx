<%@ WebService Language="C#" Class="MultiServer.UserService" %>
