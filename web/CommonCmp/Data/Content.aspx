<%@ Page Language="C#" AutoEventWireup="true" Inherits="CommonCmp_Data_Content" %>
