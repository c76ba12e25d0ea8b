<%@ Page Language="C#" AutoEventWireup="true" Inherits="PaperAnalyse_Data_AnswerSheet" %>
