<%@ Page Language="C#" Inherits="_Index" AutoEventWireup="false" %>
