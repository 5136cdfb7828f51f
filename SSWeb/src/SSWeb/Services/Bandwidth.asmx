<%@ WebService Language="C#" Class="SSWeb.Services.Bandwidth" %>
