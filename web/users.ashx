<%@ WebHandler Language="C#" Class="UsersHandler" %>
