<%@ WebHandler Language="C#" Class="PaperAdminPaperCopy" %>
