<%@ WebService Language="C#" Class="MarkPaperService" %>
