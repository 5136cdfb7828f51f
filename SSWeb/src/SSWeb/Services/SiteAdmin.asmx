<%@ WebService Language="C#" Class="SSWeb.Services.SiteAdmin" %>
