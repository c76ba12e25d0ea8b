<%@ WebHandler Language="C#" Class="RoleSave" %>
