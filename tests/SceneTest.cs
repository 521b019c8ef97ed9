using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ContentApi;
using UnityEngine;
using Xunit;

// The engine stand-in is global: tests run one at a time, each from an empty scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// An empty scene with an app camera and canvas, the player prefab registered, and the content
/// server stand-in on a free loopback port. Fails a test whose scripts threw.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected static readonly ContentApiServer Server = StartServer();
    protected readonly GameObject appCamera, appCanvas;
    readonly int firstRequest = Server.Requests.Count;

    static ContentApiServer StartServer()
    {
        // The scripts block on some requests while others run in the background: enough threads
        // that a request never waits for the pool to grow.
        ThreadPool.SetMinThreads(32, 32);
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        ContentApiServer server = new ContentApiServer(port);
        server.Start();
        return server;
    }

    protected SceneTest()
    {
        EngineHost.Reset();
        LocalNotification.Sent.Clear();
        BellaVanVRPlayerController.apiBaseUrl = Server.BaseUrl;
        appCamera = new GameObject("App Camera");
        appCamera.AddComponent<Camera>();
        appCamera.tag = "MainCamera";
        appCanvas = new GameObject("App Canvas");
        appCanvas.AddComponent<Canvas>();
        Example.PlayerPrefab.Register();
    }

    public void Dispose()
    {
        Assert.Empty(EngineHost.Errors);
    }

    protected static string Host { get { return Server.BaseUrl.Split('/')[2]; } }

    /// <summary>Runs frames of 50 ms of game time, giving requests a moment of real time.</summary>
    protected static void Run(float seconds)
    {
        float end = Time.time + seconds;
        while (Time.time < end - 0.001f)
        {
            EngineHost.Step(0.05f);
            Thread.Sleep(5);
        }
    }

    protected static void RunUntil(Func<bool> condition, float maxSeconds = 30)
    {
        float end = Time.time + maxSeconds;
        while (!condition())
        {
            Assert.True(Time.time < end, "timed out");
            Run(0.05f);
        }
    }

    /// <summary>The player that is shown, the last one created.</summary>
    protected static BellaVanVRPlayerController Player
    {
        get { return UnityEngine.Object.FindObjectsOfType(typeof(BellaVanVRPlayerController)).Cast<BellaVanVRPlayerController>().Last(); }
    }

    /// <summary>How many requests for the path the server had since the test began.</summary>
    protected int Hits(string path)
    {
        return Server.Requests.Skip(firstRequest).Count(r => r.Path == path);
    }

    /// <summary>Turns the head (the camera wrapper, or the tracked pose of a VR device) by pitch (down) and yaw (right).</summary>
    protected static void Look(float pitch, float yaw)
    {
        if (UnityEngine.VR.VRSettings.loadedDeviceName != "") UnityEngine.VR.InputTracking.headRotation = Quaternion.Euler(pitch, yaw, 0);
        else Player.bellavanVRCam.cameraWrapper.transform.rotation = Quaternion.Euler(pitch, yaw, 0);
    }

    /// <summary>Turns the head so that the main camera looks at a point.</summary>
    protected static void LookAt(Vector3 point)
    {
        for (int i = 0; i < 3; i++)
        {
            Vector3 d = point - Camera.main.transform.position;
            Look(-Mathf.Asin(d.y / d.magnitude) * Mathf.Rad2Deg, (float)Math.Atan2(d.x, d.z) * Mathf.Rad2Deg);
        }
    }
}
