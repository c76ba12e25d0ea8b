<%@ WebHandler Language="C#" Class="MenuHandler" %>
