<%@ Page Language="C#" AutoEventWireup="true" Inherits="NatureTest_PracticeAdmin_Url_PracticeSettingSave" %>
