<%@ Page Language="C#" Inherits="DalroNia.Presentation._Profile" AutoEventWireup="false" %>
