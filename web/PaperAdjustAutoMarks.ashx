<%@ WebHandler Language="C#" Class="PaperAdjustAutoMarks" %>
