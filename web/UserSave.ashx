<%@ WebHandler Language="C#" Class="UserSave" %>
