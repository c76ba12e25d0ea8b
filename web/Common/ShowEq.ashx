<%@ WebHandler Language="C#" Class="ShowEq" %>
