<%@ WebService Language="C#" Class="MultiServer.MAMaintenanceService" %>
