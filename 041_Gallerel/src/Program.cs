/*
 * Configures and starts the web host. Settings protection and the agent's hybrid cache are added
 * to the builder first. Then managers, plugins, X-API-key authentication, shared singletons,
 * scoped request services and a set of background services are registered. Finally controllers are
 * mapped and the app is run.
 */
using LazyCache;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.Service.LoggingServiceCore.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);

builder.AddSettingsProtection();
builder.AddHybridCacheForAgent();

// RegisterManager names each manager's user from the current request.
builder.Services.AddHttpContextAccessor();
builder.Services.AddSingleton<IAppCache>(new CachingService());
builder.Services.RegisterManagers();
builder.Services.RegisterPlugins();
builder.Services.AddLoggingServiceXApiKeyAuthentication();

builder.Services.AddSingleton<LoggingServiceGlobalState>();
builder.Services.AddSingleton<MaintenanceModeInformation>();
builder.Services.AddScoped<UserService>();
builder.Services.AddScoped<IsSqlServeraAliveService>();
builder.Services.AddSingleton<MessageTypeReindexRun>();
// The hosted service resolves the singleton registered just above. Code that injects
// MessageTypeReindexRun therefore reaches the same instance the host runs, not a second copy.
builder.Services.AddHostedService(sp => sp.GetRequiredService<MessageTypeReindexRun>());
builder.Services.AddHostedService<CreateDatabaseBackgroundService>();
builder.Services.AddHostedService<EventProcessingActiveDatabaseBackgroundService>();
builder.Services.AddHostedService<EventProcessingArchiveDatabaseBackgroundService>();
builder.Services.AddHostedService<CopyTrackedEventsAndDataBackgroundService>();
builder.Services.AddHostedService<CopyTrackedDataRetryBackgroundService>();
builder.Services.AddHostedService<SyncEndPointsWithBizTalkBackgroundService>();
builder.Services.AddHostedService<PendingLogAuditsBackgroundService>();
builder.Services.AddHostedService<MaintenanceBackgroundService>();
// Nullable reference types are on in this build; MVC would otherwise refuse a request with a missing
// reference member before the actions' own checks run.
builder.Services.AddControllers(options => options.SuppressImplicitRequiredAttributeForNonNullableReferenceTypes = true);

var app = builder.Build();

// AddDecryption takes the built service provider, so it can only follow Build().
builder.Configuration.AddDecryption(app.Services);

app.MapControllers();

app.RunApplication();
