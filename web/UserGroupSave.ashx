<%@ WebHandler Language="C#" Class="UserGroupSave" %>
