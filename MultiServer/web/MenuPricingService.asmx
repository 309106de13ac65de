<%@ WebService Language="C#" Class="MultiServer.MenuPricingService" %>
