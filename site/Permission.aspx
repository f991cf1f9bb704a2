<%@ Page Language="C#" Inherits="_Permission" %>
