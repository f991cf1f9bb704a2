<%@ Page Language="C#" Inherits="_Modify" AutoEventWireup="false" %>
