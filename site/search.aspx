<%@ Page Language="C#" Inherits="_Search" AutoEventWireup="false" %>
