<%@ Page Language="C#" Inherits="DalroNia.Presentation._Members" AutoEventWireup="false" %>
