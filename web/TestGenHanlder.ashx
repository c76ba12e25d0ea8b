<%@ WebHandler Language="C#" Class="TestGenHanlder" %>
