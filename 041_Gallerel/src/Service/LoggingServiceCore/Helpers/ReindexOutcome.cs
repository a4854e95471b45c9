namespace Gallerel.Service.LoggingServiceCore.Helpers;
