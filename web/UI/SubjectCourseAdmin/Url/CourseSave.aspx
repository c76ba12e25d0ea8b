<%@ Page Language="C#" AutoEventWireup="true" Inherits="UI_SubjectCourseAdmin_Url_CourseSave" %>
