<%@ Page Language="C#" Inherits="_Skin" AutoEventWireup="false" %>
