<%@ WebHandler Language="C#" Class="MonitorHandler" %>
