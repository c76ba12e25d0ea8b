<%@ WebService Language="C#" Class="CourseService" %>
