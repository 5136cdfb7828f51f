<%@ WebService Language="C#" Class="SSWeb.Services.Statistics" %>
