/*
 * xUnit tests that run the wrapper against the cameras set up by cameras.cfg. They check the
 * version, activation, camera discovery events and the rule of one session per camera. A module
 * initializer points Config at that file before any test runs, and TestConfig.Wait fails a test
 * when an expected event does not arrive within five seconds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using PS_SDK_Net;
using Xunit;

// The SDK is one per process and the tests share its cameras.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestConfig
{
    [ModuleInitializer]
    internal static void UseTestCameras()
    {
        // cameras.cfg is looked up next to the test assembly, not in the current directory.
        Config.ConfigFilePath = Path.Combine(AppContext.BaseDirectory, "cameras.cfg");
    }

    public static void Wait(WaitHandle handle)
    {
        Assert.True(handle.WaitOne(TimeSpan.FromSeconds(5)), "the event was not raised");
    }
}

public class SdkTests
{
    [Fact]
    public void SdkStartsAndGivesItsVersion()
    {
        using CameraManager manager = new CameraManager();
        Assert.False(string.IsNullOrEmpty(manager.SDKVersion));
    }

    [Fact]
    public void ApplicationIDIsReadBack()
    {
        Activation.ApplicationID = "test-app";
        Assert.Equal("test-app", Activation.ApplicationID);
    }

    [Fact]
    public void SdkIsNotActivatedAndServerIsUnavailable()
    {
        Assert.False(Activation.IsSDKActivated);
        // An unactivated SDK reports an empty serial, and online activation returns its result
        // instead of throwing.
        Assert.Equal("", Activation.GetSerialNumber());
        Assert.False(Activation.IsActivationServerAvailable());
        Assert.Equal(PSResult.PS_ACTIVATION_SERVER_UNAVAILABLE, Activation.PerformOnlineActivation("SERIAL-1"));
    }

    [Fact]
    public void OfflineActivationGivesKeysAndRefusesThem()
    {
        Assert.StartsWith("http://localhost/", Activation.GetOfflineActivationServerURL());
        string key = Activation.GetActivationKey("SERIAL-1");
        Assert.NotEqual(key, Activation.GetActivationKey("SERIAL-2"));
        PSResultException e = Assert.Throws<PSResultException>(() => Activation.GetActivationKey(""));
        Assert.Equal(PSResult.PS_INVALID_SERIAL_NUMBER, e.Result);
        Assert.NotEqual(PSResult.PS_OK, Activation.PerformOfflineActivation("SERIAL-1", key));
        // ResetActivation leaves the shared SDK unactivated for later tests, which run one at a
        // time.
        Activation.ResetActivation();
        Assert.False(Activation.IsSDKActivated);
    }

    /// <summary>
    /// Expects cameras 1 and 2 to be reported connected, one camera to fail with
    /// PS_LOW_BATTERY_LEVEL, and a manager disposed right away to report nothing.
    /// </summary>
    [Fact]
    public void CameraManagerFindsTheConfiguredCameras()
    {
        using CountdownEvent connected = new CountdownEvent(2);
        using ManualResetEvent failed = new ManualResetEvent(false);
        List<PSCameraInfo> reported = new List<PSCameraInfo>();
        (PSResult, string) initError = default;
        int disposedReports = 0;
        using CameraManager manager = new CameraManager();
        manager.CameraListChanged += (info, state) =>
        {
            // Ids above 2 and disconnect reports are ignored; each qualifying report signals the
            // countdown of 2 once.
            if (info.id <= 2 && state == PSCameraConnectionState.PS_CAMERA_CONNECTED)
            {
                lock (reported) reported.Add(info);
                connected.Signal();
            }
        };
        manager.CameraInitializationError += (res, systemId) => { initError = (res, systemId); failed.Set(); };
        CameraManager disposed = new CameraManager();
        disposed.CameraListChanged += (info, state) => Interlocked.Increment(ref disposedReports);
        disposed.Dispose();

        List<PSCameraInfo> list = manager.CameraList;
        // Order matters: the ids up to 2 must be named Front camera then Back camera.
        Assert.Equal(new[] { "Front camera", "Back camera" }, list.Where(c => c.id <= 2).Select(c => c.name));
        Assert.DoesNotContain(list, c => c.name == "Broken camera");
        TestConfig.Wait(connected.WaitHandle);
        Assert.Equal(new[] { 1, 2 }, reported.Select(c => c.id).OrderBy(id => id));
        TestConfig.Wait(failed);
        Assert.Equal(PSResult.PS_LOW_BATTERY_LEVEL, initError.Item1);
        Assert.False(string.IsNullOrEmpty(initError.Item2));
        // Gives any late callback to the disposed manager 300 ms to arrive before its count is
        // checked.
        Thread.Sleep(300);
        Assert.Equal(0, disposedReports);
    }

    [Fact]
    public void CameraOpensOnceAtATime()
    {
        using CameraManager manager = new CameraManager();
        // 99 is not a configured camera id; OpenSession throws rather than returning a session.
        Assert.Equal(PSResult.PS_CAMERA_NOT_FOUND, Assert.Throws<PSResultException>(() => manager.OpenSession(99)).Result);
        Session session = manager.OpenSession(1);
        // A second session on camera 1 is refused while the first is open; after Dispose the same
        // id opens again.
        Assert.Equal(PSResult.PS_SESSION_ALREADY_OPENED, Assert.Throws<PSResultException>(() => manager.OpenSession(1)).Result);
        session.Dispose();
        manager.OpenSession(1).Dispose();
    }
}
