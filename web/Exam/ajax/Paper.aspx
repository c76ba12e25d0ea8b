<%@ Page Language="C#" AutoEventWireup="true" Inherits="Exam_ajax_Paper" %>
