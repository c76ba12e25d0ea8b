<%@ Page Language="C#" AutoEventWireup="true" Inherits="OnlinePractice_SelCourseAdmin_Url_SelCourseSave" %>
