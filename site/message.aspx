<%@ Page Language="C#" AutoEventWireup="false" Inherits="_Message" %>
