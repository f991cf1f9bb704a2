<%@ Page Language="C#" Inherits="_Alter" AutoEventWireup="false" %>
