<%@ Application Codebehind="Global.asax.cs" Inherits="MelbeVel.WebApiApplication" Language="C#" %>
