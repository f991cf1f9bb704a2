<%@ Page Language="C#" Inherits="_Forget" AutoEventWireup="false" %>
