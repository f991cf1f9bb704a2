<%@ Page Language="C#" Inherits="DalroNia.Kernel.Main" %>
