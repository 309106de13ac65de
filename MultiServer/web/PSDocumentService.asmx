<%@ WebService Language="C#" Class="MultiServer.PSDocumentService" %>
