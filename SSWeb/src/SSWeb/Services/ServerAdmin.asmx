<%@ WebService Language="C#" Class="SSWeb.Services.ServerAdmin" %>
