<%@ WebService Language="C#" Class="ServerConfigService" %>
