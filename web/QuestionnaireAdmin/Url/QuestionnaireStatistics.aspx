<%@ Page Language="C#" AutoEventWireup="true" Inherits="QuestionnaireAdmin_Url_QuestionnaireStatistics" %>
