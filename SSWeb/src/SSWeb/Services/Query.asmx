<%@ WebService Language="C#" Class="SSWeb.Services.Query" %>
