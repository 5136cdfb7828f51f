<%@ WebService Language="C#" Class="SSWeb.Services.Diagnostics" %>
