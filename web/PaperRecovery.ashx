<%@ WebHandler Language="C#" Class="PaperRecovery" %>
