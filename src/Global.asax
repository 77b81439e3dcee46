<%@ Application Codebehind="Global.asax.cs" Inherits="SayIt.MvcApplication" Language="C#" %>
