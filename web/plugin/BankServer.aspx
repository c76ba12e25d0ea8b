<%@ Page Language="C#" AutoEventWireup="true" Inherits="ASP.plugin_BankServer" %>
