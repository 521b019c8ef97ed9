/*
 * Drives one ad space through load, show and teardown by wrapping a player controller that the
 * base class creates from a prefab. LoadAd builds the controller, keeps it inactive, subscribes to
 * its events and requests the ad. The controller then moves adState from Loading to Ready, and
 * Show moves it to Showing. The video-ready event starts playback, and the video-end event sets
 * Completed. Back clicks, the player's own unload and errors all lead to Unload, which restores
 * the saved states, releases the camera texture, destroys the prefab and raises OnUnloaded.
 */
using UnityEngine;
using SimpleJSON;

namespace BellaVan
{
	public class VRAd: VRPlayerCommon
	{
		public delegate void ClickAction();
		public event ClickAction OnVideoEnd;
		public event ClickAction OnUnloaded;
    	public delegate void AdStatusChangeAction();
    	public event AdStatusChangeAction AdStatusChanged;
		
		public AdState adState = AdState.Idle;

		BellaVanVRPlayerController bellavanVRPlayerController;
		int adSpaceId;

		public VRAd(int adSpaceIdParam)
		{
			this.adSpaceId = adSpaceIdParam;
		}

		public void LoadAd()
		{
			// Calling LoadAd again tears down the previous controller first, and that teardown
			// also raises OnUnloaded.
			if (bellavanVRPlayerController != null) {
				Unload ();
			}
			ChangeAdStatus (AdState.Loading);
			bellavanVRPlayerController = createPrefab ();
      // The controller stays deactivated until Show activates it.
      bellavanVRPlayerController.gameObject.SetActive (false);
			bellavanVRPlayerController.AdMode = true;
			bellavanVRPlayerController.OnAdLoaded += new BellaVanVRPlayerController.AdLoadedAction (OnBellaVanVRPlayerOnAdLoaded);
			bellavanVRPlayerController.OnBackClicked += new BellaVanVRPlayerController.ClickAction (OnBellaVanVRPlayerBackClicked);
			bellavanVRPlayerController.OnVideoReady += new BellaVanVRPlayerController.ClickAction (OnBellaVanVRPlayerVideoReady);
			bellavanVRPlayerController.OnVideoEnd += new BellaVanVRPlayerController.ClickAction (OnBellaVanVRPlayerVideoEnd);
			bellavanVRPlayerController.OnUnloaded += new BellaVanVRPlayerController.ClickAction (OnBellaVanVRPlayerPlayerUnloaded);
			bellavanVRPlayerController.OnError += new BellaVanVRPlayerController.ErrorAction (OnBellaVanVRPlayerError);
			Logger.DebugLog ("VRAd", "adSpaceId: " + adSpaceId);
			bellavanVRPlayerController.LoadAd (adSpaceId);
		}

		void ChangeAdStatus(AdState adState)
		{
			// Setting the state it already has raises no AdStatusChanged event.
			if (this.adState != adState) {
				this.adState = adState;
				if (AdStatusChanged != null) {
					AdStatusChanged ();
				}
			}
		}

    	public void Unload()
		{
			restoreStates ();

			if (bellavanVRPlayerController != null) {
				bellavanVRPlayerController.ReleaseCameraTexture ();
				bellavanVRPlayerController = null;
			}

			destroyPrefab ();

			// Raised on every Unload, even when no controller existed.
			if (OnUnloaded != null) {
				OnUnloaded ();
			}
		}

	    /// <summary>
	    /// Defaults to showing with cardboard enabled.
	    /// </summary>
	    public void Show()
		{
			Show (true);
	    }

	    public void Show(bool cardboardEnabled) {
		// LoadAd must have run first, because this uses the controller it created.
		ChangeAdStatus (AdState.Showing);
		saveStates ();
		bellavanVRPlayerController.gameObject.SetActive (true);
		bellavanVRPlayerController.RefreshEndCardInformation ();
		bellavanVRPlayerController.PlayAd (cardboardEnabled);
	    }

		void OnBellaVanVRPlayerOnAdLoaded()
		{
			ChangeAdStatus (AdState.Ready);
		}

		void OnBellaVanVRPlayerBackClicked()
		{
			Unload ();
		}

		/// <summary>
		/// Playback starts as soon as the player reports the video ready, without waiting on the
		/// caller.
		/// </summary>
		void OnBellaVanVRPlayerVideoReady()
		{
			bellavanVRPlayerController.Play ();
		}

		void OnBellaVanVRPlayerVideoEnd()
		{
			ChangeAdStatus (AdState.Completed);
			if (OnVideoEnd != null) {
				OnVideoEnd ();
			}
		}

		void OnBellaVanVRPlayerPlayerUnloaded()
		{
			Unload ();
		}

		void OnBellaVanVRPlayerError(int errorCode, string errorMessage)
		{
			// Unload does not touch adState, so the state is still Failed after teardown.
			ChangeAdStatus (AdState.Failed);
			Unload ();
		}

		public bool IsLoading()
		{
			return adState == AdState.Loading;
		}

		public bool IsReady()
		{
			return adState == AdState.Ready;
		}

		public bool IsShowing()
		{
			return adState == AdState.Showing;
		}

		public bool IsCompleted()
		{
			return adState == AdState.Completed;
		}

		public bool IsFailed()
		{
			return adState == AdState.Failed;
		}
	}
}
