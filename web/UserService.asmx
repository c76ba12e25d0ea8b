<%@ WebService Language="C#" Class="UserService" %>
