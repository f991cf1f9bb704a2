<%@ Page Language="C#" Inherits="_Help" %>
