<%@ Page Language="C#" AutoEventWireup="true" Inherits="NatureTest_TestAdmin_MarkPapers_Url_MarkPaperSave" %>
