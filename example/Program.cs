// The host's part: an app scene (a main camera and a canvas), the player prefab, and frames run in
// real time while the kit plays content or an ad. Prints each event, the progress text once a
// second, and whether the app's camera is shown.
//   dotnet run --project example -- <api base url> play <contentId> [--ad <adSpaceId>] [--cardboard]
//   dotnet run --project example -- <api base url> ad <adSpaceId> [--cardboard]
using System;
using System.Linq;
using System.Threading;
using BellaVan;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        const float FrameTime = 1 / 30f, TimeLimit = 60;

        public static int Main(string[] args)
        {
            if (args.Length < 3 || (args[1] != "play" && args[1] != "ad"))
            {
                Console.Error.WriteLine("usage: <api base url> play <contentId> [--ad <adSpaceId>] [--cardboard] | <api base url> ad <adSpaceId> [--cardboard]");
                return 2;
            }
            BellaVanVRPlayerController.apiBaseUrl = args[0].TrimEnd('/') + "/";
            bool cardboard = args.Contains("--cardboard");
            int adIndex = Array.IndexOf(args, "--ad");
            int id = int.Parse(args[2]);

            GameObject appCamera = new GameObject("App Camera");
            appCamera.AddComponent<Camera>();
            appCamera.tag = "MainCamera";
            new GameObject("App Canvas").AddComponent<Canvas>();
            PlayerPrefab.Register();

            bool done = false;
            float endAt = TimeLimit;
            Action<string> print = text => Console.WriteLine("[" + Time.time.ToString("00.0") + "s] " + text + " (app camera " + (appCamera.activeSelf ? "shown" : "hidden") + ")");
            VRAd ad = null;
            if (args[1] == "play")
            {
                VRPlayer player = new VRPlayer();
                player.OnVideoReady += () => print("video ready");
                player.OnVideoEnd += () => { print("video end"); player.Unload(); };
                player.OnUnloaded += () => { print("unloaded"); done = true; };
                if (adIndex > 0) player.LoadAndPlay(id, int.Parse(args[adIndex + 1]), cardboard);
                else player.LoadAndPlay(id, cardboard);
            }
            else
            {
                ad = new VRAd(id);
                ad.AdStatusChanged += () =>
                {
                    print("ad " + ad.adState);
                    if (ad.IsReady()) ad.Show(cardboard);
                    // The end card waits for a person: the run ends two seconds after the ad does.
                    if (ad.IsCompleted() || ad.IsFailed()) endAt = Math.Min(endAt, Time.time + 2);
                };
                ad.OnVideoEnd += () => print("ad video end");
                ad.OnUnloaded += () => { print("ad unloaded"); done = true; };
                ad.LoadAd();
            }

            float nextReport = 1;
            while (!done && Time.time < endAt)
            {
                EngineHost.Step(FrameTime);
                Thread.Sleep((int)(FrameTime * 1000));
                if (Time.time < nextReport) continue;
                nextReport += 1;
                BellaVanVRPlayerController shown = UnityEngine.Object.FindObjectsOfType(typeof(BellaVanVRPlayerController)).Cast<BellaVanVRPlayerController>().LastOrDefault();
                if (shown != null) print("progress " + shown.ProgressText.text);
            }
            if (!done && ad != null) ad.Unload();
            print(done ? "done" : "time limit reached");
            return EngineHost.Errors.Count == 0 ? 0 : 1;
        }
    }
}
