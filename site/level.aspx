<%@ Page Language="C#" Inherits="_Level" AutoEventWireup="false" %>
