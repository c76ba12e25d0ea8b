<%@ WebService Language="C#" Class="ProblemService" %>
