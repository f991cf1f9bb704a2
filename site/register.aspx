<%@ Page Language="C#" Inherits="_Register" AutoEventWireup="false" %>
