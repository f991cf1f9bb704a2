<%@ Page Language="C#" Inherits="_Login" AutoEventWireup="false" %>
