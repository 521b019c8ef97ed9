/*
 * Wraps a prefab-based player controller for one playback session. Loading saves and hides the
 * scene's cameras, canvases and other players, instantiates the prefab, subscribes to its events
 * and starts the given content id. The overload with an ad space also creates a VRAd and shows it
 * once its status reports ready. Unload restores the saved scene, destroys the prefab and raises
 * OnUnloaded; back clicks and controller unloads route through it. Video ready and end are
 * forwarded, and ready also starts playback.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BellaVan
{
    public class VRPlayer : VRPlayerCommon
    {
        public  delegate void ClickAction();
        public event ClickAction OnVideoReady;
        public event ClickAction OnVideoEnd;
        public event ClickAction OnUnloaded;

        /// <summary>
        /// Non-null while a prefab is loaded; LoadAndPlay checks it to unload the previous session
        /// first.
        /// </summary>
        private BellaVanVRPlayerController bellavanVRPlayerController = null;
        private VRAd vrAd = null;


        public VRPlayer(){ }

        public void LoadAndPlay(int contentId, bool cardboardEnabled = true)
        {
            // Unloading first restores the earlier scene state; otherwise saveStates would return
            // early on its flag and keep the old records.
            if (bellavanVRPlayerController != null) Unload();

            saveStates();

            // Created after saveStates, so the new player is not among the objects that were
            // hidden.
            bellavanVRPlayerController = createPrefab();
            bellavanVRPlayerController.OnBackClicked += OnBellaVanVRPlayerBackClicked;
            bellavanVRPlayerController.OnVideoReady += OnBellaVanVRPlayerVideoReady;
            bellavanVRPlayerController.OnVideoEnd += OnBellaVanVRPlayerVideoEnd;
            bellavanVRPlayerController.OnUnloaded += OnBellaVanVRPlayerPlayerUnloaded;
            bellavanVRPlayerController.OnError += OnBellaVanVRPlayerError;

            bellavanVRPlayerController.LoadAndPlay(contentId, cardboardEnabled);
        }

        public void LoadAndPlay(int contentId, int adSpaceId, bool cardboardEnabled = true)
        {
            if (bellavanVRPlayerController != null)
                Unload();

            saveStates();

            bellavanVRPlayerController = createPrefab();
            bellavanVRPlayerController.OnBackClicked += OnBellaVanVRPlayerBackClicked;
            bellavanVRPlayerController.OnVideoReady += OnBellaVanVRPlayerVideoReady;
            bellavanVRPlayerController.OnVideoEnd += OnBellaVanVRPlayerVideoEnd;
            bellavanVRPlayerController.OnUnloaded += OnBellaVanVRPlayerPlayerUnloaded;
            bellavanVRPlayerController.OnError += OnBellaVanVRPlayerError;

            bellavanVRPlayerController.LoadAndPlay(contentId, cardboardEnabled);

            // Any earlier ad is unloaded and dropped before the new one replaces it.
            if(vrAd != null)
            {
                vrAd.Unload();
                vrAd = null;
            }
            vrAd = new VRAd(adSpaceId);
            // The handler is attached before LoadAd, so a status change raised during loading
            // reaches it.
            vrAd.AdStatusChanged += OnAdStatusChanged;
            vrAd.LoadAd();
        }

        private void OnAdStatusChanged()
        {
            // Status changes that do not report ready are ignored.
            if (vrAd.IsReady())
            {
                vrAd.Show();
            }
        }

        public void Unload()
        {
            // Runs even when no controller is loaded; the flag inside restoreStates makes a
            // repeated call do nothing.
            restoreStates();

            if (bellavanVRPlayerController != null)
            {
                bellavanVRPlayerController.ReleaseCameraTexture();
                bellavanVRPlayerController = null;
            }

            destroyPrefab();

            if (OnUnloaded != null) OnUnloaded();
        }

        void OnBellaVanVRPlayerBackClicked()
        {
            Unload();
        }

        void OnBellaVanVRPlayerVideoReady()
        {
            if (OnVideoReady != null) OnVideoReady();
            // Subscribers are notified before Play is called on the controller.
            bellavanVRPlayerController.Play();
        }

        void OnBellaVanVRPlayerVideoEnd()
        {
            if (OnVideoEnd != null) OnVideoEnd();
        }

        void OnBellaVanVRPlayerPlayerUnloaded()
        {
            // Unload raises OnUnloaded.
            Unload();
        }

        /// <summary>
        /// A playback error (code 0) unloads the player. A load error leaves it to the controller's
        /// alert, whose close unloads; only the event is raised here.
        /// </summary>
        void OnBellaVanVRPlayerError(int errorCode, string errorMessage)
        {
            // Raise the OnUnloaded event, through Unload on a playback error
            if (errorCode == 0) Unload();
            else if (OnUnloaded != null) OnUnloaded();
        }
    }
}
