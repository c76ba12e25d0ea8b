<%@ WebHandler Language="C#" Class="UserExport" %>
