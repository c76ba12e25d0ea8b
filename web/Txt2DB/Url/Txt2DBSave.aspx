<%@ Page Language="C#" AutoEventWireup="true" Inherits="Txt2DB_Url_Txt2DBSave" %>
