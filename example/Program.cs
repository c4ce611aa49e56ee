/*
 * Command-line demo of the wrapper: it prints the SDK version and activation state, lists the
 * cameras, opens the first one and prints its properties. It then takes one shot, downloads it and
 * lists the camera's files. Exit code 0 means success, 1 a failed SDK call and 2 a missing OUTDIR.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PS_SDK_Net;

// The library at work: the SDK's version and activation, the cameras, the first camera's properties,
// one shot downloaded into the folder given, and the camera's file list.
if (args.Length < 1)
{
    Console.WriteLine("usage: dotnet run --project example -- OUTDIR [CONFIG]");
    return 2;
}
// The optional second argument becomes an absolute config path, set before any SDK object is
// created.
if (args.Length > 1)
    Config.ConfigFilePath = Path.GetFullPath(args[1]);
try
{
    using CameraManager manager = new CameraManager();
    Console.WriteLine($"SDK version: {manager.SDKVersion}, activated: {Activation.IsSDKActivated}");
    List<PSCameraInfo> cameras = manager.CameraList;
    foreach (PSCameraInfo camera in cameras)
        Console.WriteLine($"camera {camera.id}: {camera.name}");
    using Session session = manager.OpenSession(cameras[0].id);
    Console.WriteLine($"opened {session.CameraInfo.name}");
    foreach (Property property in session.Properties)
        Console.WriteLine($"  {property.Name} = {property.Value} (available: {string.Join(", ", property.AvailableValues)})");
    PSFileInfo shot = session.Shoot();
    // OUTDIR is created if absent; for OUTDIR out and a shot named A, the file goes to out/A.pgm
    // under the current directory.
    string path = Path.Combine(Directory.CreateDirectory(args[0]).FullName, shot.name + ".pgm");
    session.DownloadFileTo(shot, path);
    Console.WriteLine($"shot {shot.name}, {shot.size} bytes, written to {path}");
    Console.WriteLine($"files on the camera: {string.Join(", ", session.FileList.Select(f => f.name))}");
}
catch (PSResultException e)
{
    Console.WriteLine($"SDK call failed: {e.Result}");
    return 1;
}
return 0;
