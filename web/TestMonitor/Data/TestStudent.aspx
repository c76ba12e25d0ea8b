<%@ Page Language="C#" AutoEventWireup="true" Inherits="TestMonitor_Data_TestStudent" %>
