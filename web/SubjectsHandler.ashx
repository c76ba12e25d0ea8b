<%@ WebHandler Language="C#" Class="SubjectsHandler" %>
