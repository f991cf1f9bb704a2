<%@ Page Language="C#" Inherits="_Vote" AutoEventWireup="false" %>
