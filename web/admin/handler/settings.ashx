<%@ WebHandler Language="C#" Class="SettingsHandler" %>
