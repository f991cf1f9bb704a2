<%@ Page Language="C#" Inherits="DalroNia.Presentation._Board" AutoEventWireup="false" %>
