/*
 * Tests the Session API against camera 1, opened by a CameraManager: camera info, property reads
 * and writes, shooting and downloads, video, zoom, focus, live view and power-down. xUnit builds a
 * new instance for each test, so every test gets its own manager and session and disposes both
 * afterwards. Events are checked by storing what handlers receive, or by waiting on a wait handle
 * for async calls, and then asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PS_SDK_Net;
using Xunit;

public class SessionTests : IDisposable
{
    private CameraManager manager = new CameraManager();
    private Session session;

    public SessionTests()
    {
        session = manager.OpenSession(1);
    }

    public void Dispose()
    {
        // The session is disposed before the manager that opened it.
        session.Dispose();
        manager.Dispose();
    }

    private static PSResult Fails(Action action)
    {
        // Unwraps the PSResult carried by the thrown PSResultException, so tests can assert the
        // exact error code rather than only that a call failed.
        return Assert.Throws<PSResultException>(action).Result;
    }

    [Fact]
    public void SessionGivesItsCamera()
    {
        Assert.Equal(1, session.CameraInfo.id);
        Assert.Equal("Front camera", session.CameraInfo.name);
        Assert.Equal(PSCameraConnectionState.PS_CAMERA_CONNECTED, session.ConnectionState);
    }

    [Fact]
    public void PropertiesAreReadAndWritten()
    {
        Property mode = session.Properties.Single(p => p.Prop == PSProp.PS_ShootingMode);
        mode.Value = mode.AvailableValues.First(v => v.Name == "Auto");
        Assert.Equal(new[] { PSProp.PS_ShootingMode, PSProp.PS_ImageSize, PSProp.PS_BatteryLevel }, session.Properties.Select(p => p.Prop));
        Property size = session.Properties.Single(p => p.Prop == PSProp.PS_ImageSize);
        Assert.True(size.isRW);
        ProperyValue_ImageSize small = size.AvailableValues.Cast<ProperyValue_ImageSize>().Single(v => v.Width == 320 && v.Height == 240);
        Property changed = null;
        session.PropertyChanged += p => changed = p;
        size.Value = small;
        Assert.Equal(small, size.Value);
        Assert.Equal(size, changed);
        // Putting a freshly read property list into a hash set checks that the instance raised by
        // PropertyChanged is equal, and hashes equally, to one from a new read.
        Assert.Contains(changed, session.Properties.ToHashSet());
        // Concatenating the values with themselves and then calling Distinct relies on value
        // equality, so each duplicate collapses and three distinct image sizes remain.
        Assert.Equal(3, size.AvailableValues.Concat(size.AvailableValues).Distinct().Count());
        // 99 is not among the available raw values, so the write is rejected with
        // PS_UNSUPPORTED_PROPERTY_VALUE.
        Assert.Equal(PSResult.PS_UNSUPPORTED_PROPERTY_VALUE, Fails(() => size.PSValue = 99));
        Property battery = session.Properties.Single(p => p.Prop == PSProp.PS_BatteryLevel);
        Assert.False(battery.isRW);
        Assert.False(string.IsNullOrEmpty(battery.Name + battery.Value.Name));
        // BatteryLevel is read-only (isRW false), so even a value from its own list is refused
        // with PS_FAILED.
        Assert.Equal(PSResult.PS_FAILED, Fails(() => battery.Value = battery.AvailableValues.First()));

        bool listChanged = false;
        session.PropertyListChanged += () => listChanged = true;
        // Switching the mode to Manual changes which properties exist, which raises
        // PropertyListChanged and adds ISOSpeed.
        mode.Value = mode.AvailableValues.First(v => v.Name == "Manual");
        Assert.True(listChanged);
        Assert.Contains(session.Properties, p => p.Prop == PSProp.PS_ISOSpeed);
    }

    [Fact]
    public void ShotsAreDownloadedAndDeleted()
    {
        session.Properties.Single(p => p.Prop == PSProp.PS_ImageSize).PSValue = 1;
        PSFileInfo shot = session.Shoot();
        Assert.Contains(session.FileList, f => f.id == shot.id && f.name == shot.name);
        string path = Path.GetTempFileName();
        session.DownloadFileTo(shot, path);
        byte[] image = File.ReadAllBytes(path);
        Assert.Equal(shot.size, image.Length);
        Assert.StartsWith("P5\n800 600\n", Encoding.ASCII.GetString(image, 0, 11));

        using AutoResetEvent done = new AutoResetEvent(false);
        (PSResult res, PSFileInfo file) shotAsync = default, downloaded = default;
        // Both handlers signal the same AutoResetEvent; it resets after each wait releases, so it
        // serves once for the shot and once for the download.
        session.ShootAsyncCompleted += (res, file) => { shotAsync = (res, file); done.Set(); };
        session.DownloadFileToAsyncCompleted += (res, file) => { downloaded = (res, file); done.Set(); };
        session.ShootAsync();
        TestConfig.Wait(done);
        Assert.Equal(PSResult.PS_OK, shotAsync.res);
        Assert.Contains(session.FileList, f => f.id == shotAsync.file.id);
        File.Delete(path);
        session.DownloadFileToAsync(shotAsync.file, path);
        TestConfig.Wait(done);
        Assert.Equal((PSResult.PS_OK, shotAsync.file.id), (downloaded.res, downloaded.file.id));
        Assert.Equal(shotAsync.file.size, new FileInfo(path).Length);

        session.DeleteFile(shot);
        Assert.DoesNotContain(session.FileList, f => f.id == shot.id);
        // Once a file is deleted, downloading it again fails with PS_FAILED.
        Assert.Equal(PSResult.PS_FAILED, Fails(() => session.DownloadFileTo(shot, path)));
        File.Delete(path);
    }

    [Fact]
    public void VideoIsRecorded()
    {
        Assert.True(session.IsVideoSupported);
        session.StartVideo();
        PSFileInfo video = session.StopVideo();
        Assert.Contains(session.FileList, f => f.id == video.id);
        // Stopping when no recording is running fails with PS_FAILED.
        Assert.Equal(PSResult.PS_FAILED, Fails(() => session.StopVideo()));

        using ManualResetEvent done = new ManualResetEvent(false);
        PSFileInfo stopped = default;
        session.StopVideoAsyncCompleted += (res, file) => { stopped = file; done.Set(); };
        session.StartVideo();
        session.StopVideoAsync();
        TestConfig.Wait(done);
        // The second recording must appear in the file list under an id different from the first.
        Assert.Contains(session.FileList, f => f.id == stopped.id && f.id != video.id);
    }

    [Fact]
    public void ZoomIsSetWithinItsMaximum()
    {
        int changes = 0;
        session.ZoomChanged += () => changes++;
        session.Zoom = session.MaximumZoom;
        Assert.Equal(session.MaximumZoom, session.Zoom);
        // One assignment raises ZoomChanged exactly once.
        Assert.Equal(1, changes);
        Assert.Equal(PSResult.PS_FAILED, Fails(() => session.Zoom = session.MaximumZoom + 1));
    }

    [Fact]
    public void FocusIsSetAndShifted()
    {
        int changes = 0;
        session.FocusChanged += () => changes++;
        session.Focus = 40;
        session.FocusShift(5);
        // FocusShift is relative: 40 plus 5 gives 45.
        Assert.Equal(45, session.Focus);
        session.UpdateAEAF();
        // Three events: setting Focus, FocusShift and UpdateAEAF each raise FocusChanged once.
        Assert.Equal(3, changes);
    }

    [Fact]
    public void LiveViewGivesFrames()
    {
        // No frame is available until preview is on; once preview is turned off again, the call
        // fails with PS_RESULT_NOT_READY as before.
        Assert.Equal(PSResult.PS_RESULT_NOT_READY, Fails(() => session.GetPreviewFrame()));
        using ManualResetEvent frame = new ManualResetEvent(false);
        session.NewPreviewFrame += () => frame.Set();
        session.PreviewState = true;
        TestConfig.Wait(frame);
        Assert.True(session.PreviewState);
        Assert.StartsWith("P5", Encoding.ASCII.GetString(session.GetPreviewFrame()));
        session.PreviewState = false;
        Assert.Equal(PSResult.PS_RESULT_NOT_READY, Fails(() => session.GetPreviewFrame()));
    }

    [Fact]
    public void PowerDownDisconnectsTheCamera()
    {
        using Session camera = manager.OpenSession(4);
        // Both start at the opposite of the expected outcome, so the later asserts pass only if
        // the events actually fired.
        PSResult error = PSResult.PS_OK;
        PSCameraConnectionState managerState = PSCameraConnectionState.PS_CAMERA_CONNECTED;
        camera.CameraError += res => error = res;
        manager.CameraListChanged += (info, state) => { if (info.id == 4) managerState = state; };
        camera.PowerDown();
        Assert.Equal(PSResult.PS_CAMERA_DISCONNECTED, error);
        Assert.Equal(PSCameraConnectionState.PS_CAMERA_DISCONNECTED, managerState);
        Assert.Equal(PSCameraConnectionState.PS_CAMERA_DISCONNECTED, camera.ConnectionState);
        Assert.Equal(PSResult.PS_CAMERA_DISCONNECTED, Fails(() => camera.Shoot()));
        // After power-down, camera 4 is also removed from the manager's camera list.
        Assert.DoesNotContain(manager.CameraList, c => c.id == 4);
    }
}
