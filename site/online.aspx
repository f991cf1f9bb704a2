<%@ Page Language="C#" Inherits="_Online" AutoEventWireup="false" %>
