<%@ Page Language="C#" Inherits="_TaxStrategy" AutoEventWireup="false" %>
