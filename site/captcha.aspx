<%@ Page Language="C#" AutoEventWireup="false" Inherits="_Captcha" %>
