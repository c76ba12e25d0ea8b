<%@ Page Language="C#" AutoEventWireup="true" Inherits="Paper_TestGen_Data_TestGenPartitionList" %>
