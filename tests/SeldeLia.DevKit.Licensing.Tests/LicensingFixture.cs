/*
 * Builds the one service container and database server process that every test in the Licensing
 * collection shares. The constructor picks a free loopback port, starts a Node.js server script
 * that speaks the MongoDB protocol on it, and seeds a two-plan catalogue. It then registers the
 * host's services and the licensing module's services on one ServiceCollection. Services resolve
 * the fixture's own RSA key, plan catalogue, user directory, log recorder and event queue, so
 * tests can verify signatures and inspect events and logs afterwards. Scope gives each test a
 * request scope with a signed-in user, and Dispose disposes the container before killing the
 * server.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Application.Services;
using SeldeLia.DevKit.Contracts.Domain;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Domain.Events;
using SeldeLia.DevKit.Host;
using SeldeLia.DevKit.Infrastructure.Database;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Licensing.Dtos;
using SeldeLia.DevKit.Licensing.Infrastructure;
using SeldeLia.DevKit.Licensing.Services;

namespace SeldeLia.DevKit.Licensing.Tests;

/// <summary>
/// xUnit creates one LicensingFixture for all classes marked with this collection and runs those
/// classes one after another, so they share its database and event queue.
/// </summary>
[CollectionDefinition(nameof(LicensingCollection))]
public class LicensingCollection : ICollectionFixture<LicensingFixture>;

/// <summary>
/// Starts the MongoDB stand-in and builds the container with the host's part and the module's
/// registrations from behind its licence check.
/// </summary>
public sealed class LicensingFixture : IDisposable
{
    public const string ProPlanId = "plan-pro";
    public const string HostingPlanId = "plan-hosting";

    /// <summary>
    /// The database server process; it has to run as long as the container does and is killed in
    /// Dispose.
    /// </summary>
    private readonly Process _mongo;

    public LicensingFixture()
    {
        // Binding to port 0 lets the OS choose a free port, which is read and then released so the
        // server can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        _mongo = Process.Start(new ProcessStartInfo("node", [FindServer(), port.ToString()]) { RedirectStandardOutput = true })!;
        // Reading the first output line waits until the server writes it, and that line must
        // contain listening, so no test connects before the server reports it is ready.
        if (_mongo.StandardOutput.ReadLine()?.Contains("listening") != true)
            throw new InvalidOperationException("The MongoDB stand-in did not start (npm ci --prefix stubs/mongo).");

        // Level 2 and system name PRO match the values NewLicense puts on each licence it builds.
        Plans.Add(new GetPlanDto { Id = ProPlanId, Type = PlanType.Licensing, SystemName = "PRO", DisplayName = "Professional", Level = 2 });
        Plans.Add(new GetPlanDto { Id = HostingPlanId, Type = PlanType.Service, SystemName = "HOSTING", DisplayName = "Hosting", Level = 1 });

        var services = new ServiceCollection();
        services.AddLogging(builder => builder.AddProvider(Logs));
        services.AddLocalization();
        // Every test uses this one database name, so records from earlier tests stay visible to
        // later ones.
        services.AddSingleton(new MongoDbSettings { ConnectionString = $"mongodb://127.0.0.1:{port}", DatabaseName = "licensing_tests" });
        // Registering the fixture's own RSA instance is what lets Verifies check the signatures
        // that the module produces.
        services.AddSingleton(Rsa);
        services.AddSingleton<IPlanAccessorService>(Plans);
        services.AddSingleton<IUserAccessorService>(Users);
        // CurrentUser is scoped, so each scope gets its own instance, which Scope fills in after
        // the scope is created.
        services.AddScoped<ICurrentUser, CurrentUser>();
        services.AddSingleton(PublishedEvents);
        // The open-generic handler appends every domain event published through MediatR to
        // PublishedEvents.
        services.AddTransient(typeof(INotificationHandler<>), typeof(EventRecorder<>));

        // What AddLicensingModule registers once its licence check has passed.
        services.RegisterHandlers(typeof(Startup));
        // These helpers are private static methods on Startup, so reflection invokes them with the
        // collection as their only argument; renaming one or changing its parameters breaks the
        // fixture at construction.
        foreach (var helper in new[] { "AddMongoDbContext", "AddDomainServices", "AddApplicationServices" })
            typeof(Startup).GetMethod(helper, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [services]);
        services.AddMappingProfileFromAssemblyContaining<MappingProfile>();
        services.RegisterBaseModule(typeof(Startup).Assembly);
        services.AddValidatorsFromAssembly(typeof(Startup).Assembly);

        Provider = services.BuildServiceProvider();
    }

    public ServiceProvider Provider { get; }
    public RSA Rsa { get; } = RSA.Create(2048);
    public PlanCatalogue Plans { get; } = new();
    public UserDirectory Users { get; } = new();
    public LogRecorder Logs { get; } = new();
    public ConcurrentQueue<IDomainEvent> PublishedEvents { get; } = new();

    /// <summary>
    /// A request scope in which <paramref name="userId"/> is signed in with the given grants.
    /// </summary>
    public AsyncServiceScope Scope(string userId, params string[] grants)
    {
        // The cast depends on ICurrentUser being registered as CurrentUser; setting the id and
        // grants before returning means every service in the scope sees the signed-in user.
        var scope = Provider.CreateAsyncScope();
        var user = (CurrentUser)scope.ServiceProvider.GetRequiredService<ICurrentUser>();
        user.Id = userId;
        foreach (var grant in grants)
            user.Grant(grant);
        return scope;
    }

    /// <summary>
    /// Each call makes a new subscription id, so licences from separate calls do not collide on
    /// subscription; reusing one DTO repeats the id, which StorageTests relies on to provoke a
    /// duplicate.
    /// </summary>
    public static CreateLicenseDto NewLicense(string userId, BillingCycle billingCycle = BillingCycle.Monthly) => new()
    {
        Email = $"{userId}@example.com",
        Mode = LicenseMode.Production,
        SubscriptionId = "sub-" + Guid.NewGuid(),
        PlanId = ProPlanId,
        UserId = userId,
        BillingCycle = billingCycle,
        PlanSystemName = "PRO",
        Level = 2
    };

    /// <summary>
    /// Creates a licence through ILicenseService and returns its id.
    /// </summary>
    public async Task<string> CreateLicense(IServiceProvider services, CreateLicenseDto input)
    {
        var result = await services.GetRequiredService<ILicenseService>().CreateLicense(input);
        // On failure the assertion message carries the service's errors, so a failed setup shows
        // its cause rather than a later null Value.
        Assert.True(result.IsSuccess, string.Join(" ", result.Errors));
        return result.Value.EntityId;
    }

    /// <summary>
    /// Signatures are Base64 RSA PKCS#1 v1.5 over the SHA-256 hash of the UTF-8 text.
    /// </summary>
    public bool Verifies(string text, string signature) =>
        Rsa.VerifyData(System.Text.Encoding.UTF8.GetBytes(text), Convert.FromBase64String(signature),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

    public void Dispose()
    {
        Provider.Dispose();
        _mongo.Kill();
        _mongo.Dispose();
    }

    private static string FindServer()
    {
        // Walks up from the test output folder until stubs/mongo/server.js exists, so the path
        // does not depend on how deep the build output sits.
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
        {
            var server = Path.Combine(dir.FullName, "stubs", "mongo", "server.js");
            if (File.Exists(server))
                return server;
        }
        throw new FileNotFoundException("stubs/mongo/server.js");
    }
}

/// <summary>
/// Registered as an open generic, so an instance is made for each event type and each handled event
/// is appended to the shared queue.
/// </summary>
public class EventRecorder<T>(ConcurrentQueue<IDomainEvent> published) : INotificationHandler<T> where T : IDomainEvent
{
    public Task Handle(T notification, CancellationToken cancellationToken)
    {
        published.Enqueue(notification);
        return Task.CompletedTask;
    }
}

public sealed class LogRecorder : ILoggerProvider
{
    /// <summary>
    /// Each entry keeps the logger category, the level and the formatted message, so tests can look
    /// for a particular log line.
    /// </summary>
    public ConcurrentQueue<(string Category, LogLevel Level, string Message)> Entries { get; } = new();

    public ILogger CreateLogger(string categoryName) => new Logger(this, categoryName);

    public void Dispose()
    {
    }

    private sealed class Logger(LogRecorder recorder, string category) : ILogger
    {
        /// <summary>
        /// Scopes are not tracked; only individual entries are recorded.
        /// </summary>
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        /// <summary>
        /// Every level is enabled, so nothing is filtered before it reaches Entries.
        /// </summary>
        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter) =>
            recorder.Entries.Enqueue((category, logLevel, formatter(state, exception)));
    }
}
