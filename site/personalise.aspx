<%@ Page Language="C#" Inherits="_Personalise" AutoEventWireup="false" %>
