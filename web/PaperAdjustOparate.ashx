<%@ WebHandler Language="C#" Class="PaperAdjustOparate" %>
