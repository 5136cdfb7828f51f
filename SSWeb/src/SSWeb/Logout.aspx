<%@ Page Language="C#" Inherits="SSWeb.Logout" AutoEventWireup="true" %>
