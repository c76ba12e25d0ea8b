<%@ WebHandler Language="C#" Class="ScoreExport" %>
