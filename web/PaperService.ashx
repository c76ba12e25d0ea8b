<%@ WebHandler Language="C#" Class="PaperServiceHandler" %>
