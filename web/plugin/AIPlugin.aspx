<%@ Page Language="C#" AutoEventWireup="true" Inherits="plugin_AIPlugin" %>
