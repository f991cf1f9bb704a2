<%@ Page Language="C#" Inherits="_Topic" AutoEventWireup="false" %>
