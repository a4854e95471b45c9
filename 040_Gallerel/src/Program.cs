using Gallerel.Libraries.Authorization.Authentication.Extensions;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.LogApiCore.Authorization;
using Gallerel.LogApiCore.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);

builder.AddSettingsProtection();

// OpenId when services:identity-provider-discovery-endpoint:http:0 is set, else WindowsAuth.
await builder.AddLogApiAuthentication();
builder.AddAuthorizationPoliciesAndRegisterGallerelAuthorizationHandler();

// RegisterManager names each manager's user from the current request.
builder.Services.AddHttpContextAccessor();
builder.Services.RegisterManagers();
builder.Services.AddControllers();

var app = builder.Build();

builder.Configuration.AddDecryption(app.Services);

app.MapControllers();

app.Run();
