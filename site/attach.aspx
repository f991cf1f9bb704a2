<%@ Page Language="C#" Inherits="_Attach" AutoEventWireup="false" %>
