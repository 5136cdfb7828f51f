<%@ Page Language="C#" Inherits="SSWeb.Default" MasterPageFile="~/MasterPages/Horizon/Root.Master" AutoEventWireup="false" %>
