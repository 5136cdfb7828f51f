<%@ WebService Language="C#" Class="SSWeb.Services.svcGlobalUpdate" %>
