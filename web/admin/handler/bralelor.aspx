<%@ Page Language="C#" AutoEventWireup="true" Inherits="admin_handler_bralelor" %>
