<%@ Page Language="C#" AutoEventWireup="false" Inherits="DalroNia.Admin.Download" %>
