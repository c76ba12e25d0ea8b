<%@ Page Language="C#" AutoEventWireup="true" Inherits="Paper_PaperAdjust_Data_PaperAdjustProblemUpdate" %>
