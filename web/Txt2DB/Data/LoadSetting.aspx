<%@ Page Language="C#" AutoEventWireup="true" Inherits="Txt2DB_Data_LoadSetting" %>
