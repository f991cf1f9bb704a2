<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Presentation._Exchange" %>
