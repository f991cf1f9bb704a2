<%@ Page Language="C#" Inherits="DalroNia.Installer.Install" %>
