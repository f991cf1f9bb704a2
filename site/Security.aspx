<%@ Page Language="C#" Inherits="_Security" %>
