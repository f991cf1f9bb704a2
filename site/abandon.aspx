<%@ Page Language="C#" Inherits="_Abandon" AutoEventWireup="false" %>
