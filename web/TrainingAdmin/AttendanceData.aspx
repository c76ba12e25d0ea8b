<%@ Page Language="C#" AutoEventWireup="true" Inherits="TrainingAdmin_AttendanceData" %>
