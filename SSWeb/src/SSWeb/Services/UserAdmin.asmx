<%@ WebService Language="C#" Class="SSWeb.Services.UserAdmin" %>
