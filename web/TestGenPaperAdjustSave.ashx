<%@ WebHandler Language="C#" Class="PaperAdjustSave" %>
