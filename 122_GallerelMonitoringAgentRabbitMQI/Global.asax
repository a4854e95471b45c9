<%@ Application Inherits="Gallerel.MonitoringAgent.RabbitMQ.IISHost.Global" Language="C#" %>
