<%@ Page Language="C#" Inherits="_Style" AutoEventWireup="false" %>
