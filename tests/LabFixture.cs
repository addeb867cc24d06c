using System;
using System.Reflection;
using Data;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The lab server stand-in, hosted once for the tests that go through the engine.</summary>
public class LabServerFixture : IDisposable
{
    readonly WebApplication app;
    public readonly string url, sha256;

    public LabServerFixture()
    {
        app = LabServer.Start(out url, out sha256);
    }

    public void Dispose() => app.StopAsync().Wait();
}

[CollectionDefinition("lab")]
public class LabCollection : ICollectionFixture<LabServerFixture> { }

/// <summary>Each test starts with no objects, no shared data, and the settings on the stand-in.</summary>
[Collection("lab")]
public abstract class LabTest
{
    protected LabTest(LabServerFixture server)
    {
        Engine.Reset();
        typeof(DataContainer).GetField("data", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Environment.SetEnvironmentVariable("LAB_SERVER_URL", server.url);
        Environment.SetEnvironmentVariable("LAB_SERVER_SHA256", server.sha256);
    }
}
