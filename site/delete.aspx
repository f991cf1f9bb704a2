<%@ Page Language="C#" Inherits="_Delete" AutoEventWireup="false" %>
