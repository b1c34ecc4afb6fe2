using System;
using LicenseService;
using Microsoft.AspNetCore.Builder;
using Xunit;

// Starts the licence-service stand-in in-process for the tests of one collection.
public sealed class LicenseServiceFixture : IDisposable
{
    public const string BaseUrl = "https://localhost:18443";
    public const string Address = BaseUrl + LicenseServiceApp.ServicePath;

    readonly WebApplication app = LicenseServiceApp.Build(BaseUrl);

    /// <summary>
    /// Blocks until the server is listening, so that no test calls it before it starts.
    /// </summary>
    public LicenseServiceFixture() => app.StartAsync().GetAwaiter().GetResult();

    public void Dispose() => app.StopAsync().GetAwaiter().GetResult();
}

/// <summary>
/// Test classes marked with this collection share one fixture and don't run in parallel, so port
/// 18443 is bound only once.
/// </summary>
[CollectionDefinition("licence service")]
public class LicenseServiceCollection : ICollectionFixture<LicenseServiceFixture> { }
