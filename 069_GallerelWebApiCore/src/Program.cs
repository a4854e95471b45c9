// Start of the Gallerel Web API: the registrations the part already has, plus the output-cache
// policy, exception handler, product-key filter and CORS policy the controllers expect.
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.Authorization.Authentication.Registration;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.WebAPICore.Authorization;
using Gallerel.WebAPICore.DependencyInjection;
using Gallerel.WebAPICore.Filters;
using Gallerel.WebAPICore.Infrastructure;

var builder = WebApplication.CreateBuilder(args);

builder.AddServiceDefaults();
builder.AddSettingsProtection();
// Started from the source folder (dotnet run), the settings writers would rewrite the shipped appsettings.json.
builder.Services.RemoveSettingsFileWritersOutsideTheApplicationFolder(builder.Environment.ContentRootPath);
builder.AddWebApiAuthentication();
builder.AddAuthorizationPoliciesAndRegisterGallerelAuthorizationHandler();
builder.AddGallerelWebApiCoreServices();
builder.Services.RegisterManagers();
builder.AddHttpClientForWebApi();
builder.AddAiGatewayServices();
builder.AddSwagger();
builder.AddCors();
builder.Services.AddHttpContextAccessor();
builder.Services.AddOutputCache(options => options.AddPolicy("NoCache", policy => policy.NoCache()));
builder.Services.AddExceptionHandler<GlobalExceptionHandler>();
builder.Services.AddProblemDetails();
// Every action checks the licence first; with no valid key ProductKeyInvalidException becomes 426.
builder.Services.AddControllers(options => options.Filters.Add<ProductKeyFilter>())
    .AddNewtonsoftJson(WebApiJson.Configure);

var app = builder.Build();

// Needs the built service provider: settings read after this point are decrypted.
builder.Configuration.AddDecryption(app.Services);

app.UseExceptionHandler();
app.UseCors("CorsPolicy");
app.UseETagger();
app.UseAuthentication();
app.UseAuthorization();
app.UseOutputCache();
app.UseSwagger();
app.MapControllers();
app.MapDefaultEndpoints();

app.Run();
