<%@ Application Inherits="SSWeb.Global" Language="C#" %>
