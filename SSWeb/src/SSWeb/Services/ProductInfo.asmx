<%@ WebService Language="C#" Class="SSWeb.Services.ProductInfo" %>
