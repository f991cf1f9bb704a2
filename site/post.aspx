<%@ Page Language="C#" Inherits="_Post" AutoEventWireup="false" %>
