<%@ WebHandler Language="C#" Class="PapersHandler" %>
