<%@ Page Language="C#" AutoEventWireup="true" Inherits="ProblemAdmin_Url_ProblemSave" %>
