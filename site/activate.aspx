<%@ Page Language="C#" AutoEventWireup="false" Inherits="_Activate" %>
