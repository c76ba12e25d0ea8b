<%@ Page Language="C#" AutoEventWireup="true" Inherits="TrainingAdmin_trainingsettings" %>
