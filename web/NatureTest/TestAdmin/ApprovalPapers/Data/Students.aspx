<%@ Page Language="C#" AutoEventWireup="true" Inherits="NatureTest_TestAdmin_ApprovalPapers_Data_Students" %>
