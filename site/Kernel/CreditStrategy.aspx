<%@ Page Language="C#" Inherits="_CreditStrategy" AutoEventWireup="false" %>
