<%@ WebService Language="C#" Class="ExamClientService" %>
