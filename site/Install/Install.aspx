<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Installer.Install" %>
