/*
 * Drives a Unity VR media player that loads content or ads from a web API and plays video through
 * movieTexturePlayerCtrl. The video is drawn onto two sphere worlds, one per eye, or onto a flat
 * 2D plane and canvas, and ads end with an end card. Loading starts at LoadAndPlay, or at LoadAd
 * followed by PlayAd: the nested VRPlayerInternal and VRAdInternal fetch JSON through
 * HttpRequestController coroutines, then hand a media URL to InternalLoadAndPlay, which resets
 * textures, switches the rendering type and starts the movie player. The player's first-frame
 * event binds the video texture and sizes the 2D plane. Update then follows the head pose each
 * frame, animates menus and the retical, refreshes progress and time text, applies touch drag,
 * detects an ad load timeout and sends VAST quartile tracking. The CardboardEnabled and AdMode
 * setters reapply most visibility state, so reassigning them refreshes the scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.VR;
using System;
using System.Net;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

public class BellaVanVRPlayerController : MonoBehaviour {
    /// <summary>
    /// Each event here is raised with a null check wherever this class raises it; OnBackClicked
    /// comes from both the 2D back button and the 3D controls' back action.
    /// </summary>
    public event ClickAction OnBackClicked;
    public event ClickAction OnVideoReady;
    public event ClickAction OnVideoEnd;
	public event ClickAction OnUnloaded;
    public event AdLoadedAction OnAdLoaded;
    /// <summary>
    /// OnError gets 5 with "Load Ad Timeout" from the ad first-frame timeout in Update, 7 for
    /// failed or invalid content and ad requests, code 0 for movie engine errors, and otherwise
    /// whatever code the ad loader or content loader passes on.
    /// </summary>
    public event ErrorAction OnError;

    // Content, ad and impression API
    public static string apiBaseUrl = "https://api.vrcontent.example/api/v2/";

    // Control
    public PlaybackControls3DController playbackControls3DController;

    // Textures
    public Texture textureBlank;

    // Camera world
    public GameObject leftCamWrapper;
    public GameObject rightCamWrapper;
    public Camera leftCam;
    public Camera rightCam;
    public BellaVanCameraController bellavanVRCam;
    public Camera bellavanVRLeftCam;
    public Camera bellavanVRRightCam;

    // Cam retical
    public GameObject normalCamRetical;
    public GameObject bellavanVRCamRetical;

    // Alert and loading
    public GameObject popupAlertArea3D;
    public GameObject loading3D;
    public GameObject loading3DText;
    public GameObject dialog3D;
    public GameObject dialog3DText;
    public VRButton btnCloseDialog3D;
    public GameObject popupAlertArea2D;
    public GameObject loading2D;
    public GameObject loading2DText;
    public GameObject dialog2D;
    public GameObject dialog2DText;
    public Button btnCloseDialog2D;

    // Worlds
    public GameObject leftWorld;
    public GameObject rightWorld;
    public GameObject world2D;
    public GameObject plane2DBackground;
    public GameObject plane2D;
    public GameObject playerCanvas2D;
	public VRButton btnSkipAd2D;

    // Video movieTexture lipsync ( media source )
    public GameObject btnLogo;
    public GameObject btnLogoAd;
    public GameObject logoAd3D;
    public GameObject logoAd2DMode;
    public Button btnSkipAdOverlay;
    public GameObject imgFlipScreen;

    public GameObject endCardArea3D;
    public GameObject endCardArea2D;
    public Button btnEndCardCTA;
    public Button btnEndCardNotNow;
    public Text btnEndCardCTAText;
    public RawImage endCardBannerImage2D;
    public VRButton btnEndCardCTA3D;
    public VRButton btnEndCardNotNow3D;
    public TextMesh btnEndCardCTA3DText;
    public GameObject endCardBannerImage3D;
    /// <summary>
    /// End card data is stored through SetEndCardInformation; when endCardNeeded is false, the end
    /// of an ad goes straight to closing and Unload instead of showing a card.
    /// </summary>
    private bool endCardNeeded = false;
    private string endCardImageUrl;
    private string endCardCTAText;
    private string endCardCTAActionUrl;
    private string endCardNotificationLabel;
	/// <summary>
	/// True between LaunchEndCard and CloseEndCard; while it is set, the 3D controls stay hidden,
	/// the skip overlay is hidden and the retical is forced on in VR mode.
	/// </summary>
	private bool isEndCardShown = false;

    // Notifications
    public GameObject notificationsAlertArea3D;
    public GameObject notificationsAlertAndroid;
    public GameObject notificationsAlertiOS;

    // Video player ( media render )
    public MovieTexturePlayerCtrl movieTexturePlayerCtrl;
    private BellaVan.RenderingType _renderingType;

    /// <summary>
    /// Setting the type also mirrors it into the 3D controls so both agree; only
    /// SwitchRenderingType also changes which scene objects are active.
    /// </summary>
    public BellaVan.RenderingType renderingType
    {
        get { return _renderingType; }
        set
        {
            _renderingType = value;
            playbackControls3DController.renderingType = value;
        }
    }

    // UI
    public GameObject displayComponents2D;
    public Canvas playbackControls2D;
    public Button btnPlay;
    public Button btnPlayBig;
    public Button btnPause;
    public Button btnCardboard;
    public Button btnBack;
    public GameObject progressBarBG;
    public GameObject progressBarActive;
    public GameObject progressBarActiveAd;
    public Text ProgressText;
    public SeekBar progressSeekBar;
    public Button btnRadar;
    public GameObject radar;
    private float appliedGyroYAngle;
    private float calibrationYAngle;
    private int gyroCount;

    /// <summary>
    /// Cached components, looked up again through GetWorldRenderer at the start of each method that
    /// uses them.
    /// </summary>
    private Renderer leftWorldRenderer;
    private Renderer rightWorldRenderer;
    private Renderer plane2DRenderer;
    private RawImage playerCanvas2DRawImage;

    private VRPlayerInternal bellavanVRPlayerInternal;
    private VRAdInternal bellavanAdNetworkInternal;

    /// <summary>
    /// Stored by Alert and run once when the dialog is closed, then cleared.
    /// </summary>
    private ClickAction alertDialogCallback = null;

    // Touch
    private Vector3 lastWorldPoint = Vector3.zero;
    /// <summary>
    /// Last drag point projected onto the unit sphere, and the last mouse position. Vector3.zero in
    /// either means there is no earlier sample, so the first frame of a drag only records a point
    /// and applies no rotation.
    /// </summary>
    private Vector3 lastMousePosition = Vector3.zero;
    /// <summary>
    /// offsetLatitude is the yaw in degrees about Y, and offsetLongitude the pitch tilt, both
    /// applied to the world spheres in Update. Dragging, Recenter and turning Cardboard on change
    /// them.
    /// </summary>
    private float offsetLatitude = 0;
    private float offsetLongitude = 0;
    private Vector3 plane2DDimension = new Vector3(0.006f, 0.004f, 0.004f); // 16:9 | long x , height y , wide z
    /// <summary>
    /// Both flags drive the ad load timeout in Update: starting play sets playingMedia, and the
    /// movie's first-frame event sets videoFirstFrameReady.
    /// </summary>
    private bool playingMedia = false;
    private bool videoFirstFrameReady = false;

    /// <summary>
    /// Screen size at the last 2D canvas resize; RefreshPlayerCanvas2DDimension skips work while it
    /// still matches the current screen.
    /// </summary>
    private int currentScreenWidth = 0;
    private int currentScreenHeight = 0;

    // Scale correction
    private int scaleCorrectionFactorX = 1;
    /// <summary>
    /// SetupEnvironmentByPlatform sets all three factors to 1, so the multiplications that use them
    /// leave values unchanged.
    /// </summary>
    private int scaleCorrectionFactorY = 1;
    private int scaleCorrectionFactorZ = 1;

    // Cardboard menu animation
    private float dialogRotateStartAngle;
    /// <summary>
    /// Start angle, target angle and start time of the 0.5 s yaw animation that turns the 3D dialog
    /// area toward the head.
    /// </summary>
    private float dialogRotateTargetAngle;
    private float dialogRotationStartTime;

    // Cardboard endcad animation
    private float endCard3DRotateStartAngle;
    private float endCard3DRotateTargetAngle;
    private float endCard3DRotationStartTime;

    // Cardboard retical
    private bool isReticalVisible = false;

    /// <summary>
    /// SkippableAfter goes through its property so the 3D controls receive 0 as well. The end card
    /// is reset to its empty default with the placeholder banner before any ad loads.
    /// </summary>
    void Awake() {
		SkippableAfter = 0;
		
        SetEndCardInformation(false, null, "", null, "Learn More");
    }

    /// <summary>
    /// Wires the scene once: caches renderers, sets cameras and sphere scales for the device, hooks
    /// UI and movie player events, and hides both end card areas. Recenter is then run a frame
    /// later through a coroutine.
    /// </summary>
    void Start() {
        GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);

        // Start register for notifications
        LocalNotification.RegisterForNotifications();

        // Setup environment
        SetupEnvironmentByUnityVersion();
        SetupEnvironmentByPlatform();
        SetupEnvironmentByLoadedDevice();
        SetupUI();

        // Copies the movie player's current volume into the 3D controls so the bar starts in step
        // with it.
        RefreshVolumeBar();

        // Bind Events
        movieTexturePlayerCtrl.OnReady += OnMovieTexturePlayerCtrlReady;
        // These four movie events are how playback state flows back into this class: ready, end,
        // error and first frame.
        movieTexturePlayerCtrl.OnEnd += OnMovieTexturePlayerCtrlVideoEnd;
        movieTexturePlayerCtrl.OnVideoError += OnMovieTexturePlayerCtrlVideoError;
        movieTexturePlayerCtrl.OnVideoFirstFrameReady += OnMovieTexturePlayerCtrlVideoFirstFrameReady;

        endCardArea3D.gameObject.SetActive(false);
        endCardArea2D.gameObject.SetActive(false);

        // Force recenter
        StartCoroutine(RecenterRoutine());
    }

    /// <summary>
    /// Reflection lets the code run where Camera has no stereoTargetEye property: the lookup
    /// returns null and both cameras are left unchanged. Otherwise leftCam renders only the left
    /// eye and rightCam only the right eye.
    /// </summary>
    private void SetupEnvironmentByUnityVersion() {
        // Unity < 5.2 doesn't support SDK setting, Turn off
        if (leftCam.GetType().GetProperty("stereoTargetEye") != null) {
            leftCam.GetType().GetProperty("stereoTargetEye").SetValue(leftCam, StereoTargetEyeMask.Left, null);
            rightCam.GetType().GetProperty("stereoTargetEye").SetValue(rightCam, StereoTargetEyeMask.Right, null);
        }
    }

    /// <summary>
    /// With the factors at 1, the left sphere gets scale 100 and the right sphere 101 on every
    /// axis. The Android notification alert object is enabled and the iOS one is hidden.
    /// </summary>
    private void SetupEnvironmentByPlatform() {
        // (World, Plane and player canvas)'s scale and Stereo Direction setting
        scaleCorrectionFactorX = 1;
        scaleCorrectionFactorY = 1;
        scaleCorrectionFactorZ = 1;
        leftWorld.transform.localScale = new Vector3(100 * scaleCorrectionFactorX, 100 * scaleCorrectionFactorY, 100 * scaleCorrectionFactorZ);
        rightWorld.transform.localScale = new Vector3(101 * scaleCorrectionFactorX, 101 * scaleCorrectionFactorY, 101 * scaleCorrectionFactorZ);

        notificationsAlertiOS.gameObject.SetActive(false);
        notificationsAlertAndroid.gameObject.SetActive(true);
    }

    /// <summary>
    /// Native VR uses the two stereo cameras, with the wrappers yawed 1.5 degrees in opposite
    /// directions, and hides the BellaVan camera and the 2D Cardboard and back buttons. Otherwise
    /// the BellaVan camera renders, and the back button shows only outside ad mode.
    /// </summary>
    private void SetupEnvironmentByLoadedDevice() {
        if (VRUtils.isNativeVR()) {
            leftCamWrapper.transform.rotation = Quaternion.Euler(new Vector3(0, 1.5f, 0)); // Google cardboard | 
            rightCamWrapper.transform.rotation = Quaternion.Euler(new Vector3(0, -1.5f, 0)); // Google cardboard | 

            leftCam.gameObject.SetActive(true);
            rightCam.gameObject.SetActive(true);

            bellavanVRCam.gameObject.SetActive(false);

            // Hide 2D Controls
            btnCardboard.gameObject.SetActive(false);
            btnBack.gameObject.SetActive(false);

            bellavanVRCam.VRModeEnabled = false;
        }
        else {
            leftCam.gameObject.SetActive(false);
            rightCam.gameObject.SetActive(false);

            bellavanVRCam.gameObject.SetActive(true);

            // Show 2D Controls
            btnCardboard.gameObject.SetActive(true);
            btnBack.gameObject.SetActive(!AdMode);
        }
    }

    /// <summary>
    /// 2D buttons, 3D control events and VR buttons feed the same handlers, so play, pause, skip
    /// and end card actions behave alike in every view mode.
    /// </summary>
    private void SetupUI() {
        progressSeekBar.OnDragged += OnSeekBarDragged;
        progressSeekBar.OnSeeked += OnSeekBarSeeked;

        // Control UI
        btnPlay.onClick.AddListener(BtnPlayClicked);
        btnPlayBig.onClick.AddListener(BtnPlayClicked);
        btnPause.onClick.AddListener(BtnPauseClicked);
        btnCardboard.onClick.AddListener(BtnCardboardClicked);
        btnBack.onClick.AddListener(BtnBackClicked);
        btnRadar.onClick.AddListener(BtnRadarClicked);
		btnSkipAdOverlay.onClick.AddListener(SkipClicked);

        // Ad CTA
        btnEndCardCTA.onClick.AddListener(BtnEndCardAdCTAClicked);
        btnEndCardNotNow.onClick.AddListener(BtnEndCardAdNotNowClicked);

        // 3D Control
        playbackControls3DController.OnPlayClicked += BtnPlayClicked;
        playbackControls3DController.OnPauseClicked += BtnPauseClicked;
        playbackControls3DController.OnRecenterClicked += BtnRecenterClicked;
        playbackControls3DController.OnVolumeDownClicked += BtnVolumeDownClicked;
        playbackControls3DController.OnVolumeUpClicked += BtnVolumeUpClicked;
        playbackControls3DController.OnSeekClicked += SeekClicked;
        playbackControls3DController.OnBackClicked += BackClicked;
		playbackControls3DController.OnSkipClicked += SkipClicked;

        // Alert UI
        btnCloseDialog3D.OnClicked += BtnCloseDialogClicked;
        btnCloseDialog2D.onClick.AddListener(BtnCloseDialogClicked);

        // 2D skip video button
        btnSkipAd2D.OnClicked += SkipClicked;

        // 3D Ad CTA
        btnEndCardCTA3D.OnClicked += BtnEndCardAdCTAClicked;
        btnEndCardNotNow3D.OnClicked += BtnEndCardAdNotNowClicked;
    }

    private void BtnPlayClicked() {
        Play();
    }

    private void BtnPauseClicked() {
        Pause();
    }

    private void BtnCardboardClicked() {
        ToggleCardboard();
    }

    private void BtnBackClicked() {
        if (OnBackClicked != null)
            OnBackClicked();
    }

    private void BtnRadarClicked() {
        Recenter();
    }

    private void BtnRecenterClicked() {
        Recenter();
    }

    /// <summary>
    /// The volume change goes to the movie player first and is then read back, so the 3D bar shows
    /// whatever value the player settled on.
    /// </summary>
    private void BtnVolumeDownClicked() {
        movieTexturePlayerCtrl.VolumeDown();
        RefreshVolumeBar();
    }

    private void BtnVolumeUpClicked() {
        movieTexturePlayerCtrl.VolumeUp();
        RefreshVolumeBar();
    }

    /// <summary>
    /// The percent is passed through unchanged; the movie player converts it to a time.
    /// </summary>
    private void SeekClicked(float positionPercent) {
        movieTexturePlayerCtrl.SeekToPercent(positionPercent);
    }

    private void BackClicked() {
        if (OnBackClicked != null)
            OnBackClicked();
    }

	/// <summary>
	/// Skipping pauses and then runs the normal end handler, so OnVideoEnd fires and, in ad mode,
	/// the end card launches as if the video had finished.
	/// </summary>
	private void SkipClicked() {
		Pause();
		OnMovieTexturePlayerCtrlVideoEnd();
	}

    /// <summary>
    /// The CTA shows the 3D notification notice and posts a local notification labelled with
    /// endCardNotificationLabel, carrying endCardCTAActionUrl. It then closes the card and unloads
    /// after 1.5 s instead of at once.
    /// </summary>
    private void BtnEndCardAdCTAClicked() {
        notificationsAlertArea3D.gameObject.SetActive(true);
        LocalNotification.SendNotification(1, 0, "BellaVan", endCardNotificationLabel, new Color32(0xff, 0x44, 0x44, 0xff), endCardCTAActionUrl, true, true, true, "");
        CloseEndCard();
        UnloadAfterSeconds(1.5f);
    }

    /// <summary>
    /// Used both for Not now and for an ad that ends without an end card: the card closes and the
    /// player unloads immediately.
    /// </summary>
    private void BtnEndCardAdNotNowClicked() {
        CloseEndCard();
        Unload();
    }

    private void BtnCloseDialogClicked() {
        CloseAlertDialog();
    }

    /// <summary>
    /// The 3D volume bar only mirrors the movie player; it holds no volume of its own.
    /// </summary>
    private void RefreshVolumeBar() {
        playbackControls3DController.Volume = movieTexturePlayerCtrl.Volume;
    }

    /// <summary>
    /// Dragging the seek bar changes nothing during the drag; only OnSeekBarSeeked moves playback.
    /// </summary>
    private void OnSeekBarDragged(float percent) {
    }

    private void OnSeekBarSeeked(float percent) {
        movieTexturePlayerCtrl.SeekToPercent(percent);
    }

    /// <summary>
    /// Position in milliseconds, read from the movie player each frame in Update; the setter
    /// mirrors it into the 3D controls. Durations, skip times and quartile checks all compare
    /// against this value in ms.
    /// </summary>
    private float CurrentVideoPosition {
        get { return _CurrentVideoPosition; }
        set { _CurrentVideoPosition = value; playbackControls3DController.CurrentVideoPosition = value; }
    }
    private float _CurrentVideoPosition = 0;
    /// <summary>
    /// Time.time when the latest play or load began; the ad timeout in Update measures from it.
    /// </summary>
    private float timeStartPlayStamp = 0;

    private void OnMovieTexturePlayerCtrlReady() {
        if (OnVideoReady != null)
            OnVideoReady();
    }

    /// <summary>
    /// Runs both on a real end and on a skip.
    /// </summary>
    private void OnMovieTexturePlayerCtrlVideoEnd() {
        if (OnVideoEnd != null)
            OnVideoEnd();

        // Launch end card
        if (AdMode)
            LaunchEndCard();
    }

    /// <summary>
    /// Both engine error codes are dropped; listeners receive code 0.
    /// </summary>
    private void OnMovieTexturePlayerCtrlVideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra) {
        if (OnError != null)
            OnError(0, "");
    }

    /// <summary>
    /// The first decoded frame ends loading. It hides the loading UI, lets the seek bar work only
    /// outside ad mode, binds the video texture to both spheres, the 2D plane and the canvas, and
    /// sizes plane2D from the texture's aspect.
    /// </summary>
    private void OnMovieTexturePlayerCtrlVideoFirstFrameReady() {
        videoFirstFrameReady = true;
        LoadingData = false;

        playbackControls3DController.VideoIsReady = true;

        // Ads are never seekable; normal content becomes seekable only here, after LoadAndPlay and
        // InternalLoadAndPlay turned seeking off.
        progressSeekBar.Seekable = !AdMode;

        GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);
        leftWorldRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
        rightWorldRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
        plane2DRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();

        playerCanvas2DRawImage.texture = movieTexturePlayerCtrl.GetVideoTexture();

        // Update plane2D dimension
        if (movieTexturePlayerCtrl.GetVideoTexture().width * 4 / movieTexturePlayerCtrl.GetVideoTexture().height > 6) {
            // Defaut dimension 21:9
            plane2DDimension = new Vector3(0.006f, 0.004f, (movieTexturePlayerCtrl.GetVideoTexture().height * 0.006f / movieTexturePlayerCtrl.GetVideoTexture().width) * scaleCorrectionFactorY);

            // The integer test width*4/height > 6 holds for aspects of 7:4 or wider. A 1920x1080
            // frame gives 7680/1080 = 7 and takes this branch: x 0.006, y 0.004, z =
            // 1080*0.006/1920 = 0.003375 times scaleCorrectionFactorY.
            RefreshPlane2DDimension();
        }
        else {
            // Update by x if it is narrower than 21:9 - 2016-08-17
            // Scale with original ratio - 2016-08-23
            plane2DDimension = new Vector3(movieTexturePlayerCtrl.GetVideoTexture().width * 0.004f / movieTexturePlayerCtrl.GetVideoTexture().height, 0.004f, 0.004f * scaleCorrectionFactorY);
            // Narrower frames keep height 0.004 and scale x by the ratio: 1440x1080 gives
            // 5760/1080 = 5, so x = 1440*0.004/1080 ≈ 0.00533.
            RefreshPlane2DDimension();
        }

        // Shader clip values are set only now that the frame is bound, after ClearTexture blanked
        // them for the load. The canvas resize after this call passes force because the texture
        // changed while the screen may not have.
        SetClippingByRenderingType();

        // For canvas4 scale x to SharpCapScreen fix to 16:9
        RefreshPlayerCanvas2DDimension(true);
    }

    /// <summary>
    /// Sphere video types show both world spheres and hide the 2D plane, canvas and 2D skip button;
    /// Video2D and Image2D do the reverse. Image2DPanorama, Image360Mono and Image360Stereo match
    /// no case, so their objects keep their previous state while renderingType still changes.
    /// </summary>
    private void SwitchRenderingType(BellaVan.RenderingType newRenderingType) {
        renderingType = newRenderingType;

        switch (renderingType) {
            case BellaVan.RenderingType.Video360Mono:
            case BellaVan.RenderingType.Video360Stereo:
                leftWorld.SetActive(true);
                rightWorld.SetActive(true);

                plane2DBackground.SetActive(false);
                plane2D.SetActive(false);
                playerCanvas2D.SetActive(false);
				btnSkipAd2D.gameObject.SetActive(false);
                break;
            case BellaVan.RenderingType.Video180Stereo:
            case BellaVan.RenderingType.Video180Mono:
                leftWorld.SetActive(true);
                rightWorld.SetActive(true);

                plane2DBackground.SetActive(false);
                plane2D.SetActive(false);
                playerCanvas2D.SetActive(false);
				btnSkipAd2D.gameObject.SetActive(false);
                break;
            case BellaVan.RenderingType.Video2D:
                leftWorld.SetActive(false);
                rightWorld.SetActive(false);

                plane2DBackground.SetActive(true);
                plane2D.SetActive(true);
                playerCanvas2D.SetActive(true);
				btnSkipAd2D.gameObject.SetActive(true);
                break;
            case BellaVan.RenderingType.Image2D:
                leftWorld.SetActive(false);
                rightWorld.SetActive(false);

                plane2DBackground.SetActive(true);
                plane2D.SetActive(true);
                playerCanvas2D.SetActive(true);
				btnSkipAd2D.gameObject.SetActive(true);
                break;
        }

        SetPlayback2DControlsVisibility();
    }

    private void SetClippingByRenderingType() {
        GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);

        // Mono types give both eyes the whole frame; stereo types give each eye its half of the
        // side-by-side frame.
        switch (renderingType) {
            case BellaVan.RenderingType.Video360Mono:
            case BellaVan.RenderingType.Video180Mono:
                leftWorldRenderer.material.SetFloat("_clipped", 0);
                leftWorldRenderer.material.SetFloat("_clipUVMinX", 0);
                leftWorldRenderer.material.SetFloat("_clipUVMaxX", 1);
                leftWorldRenderer.material.SetFloat("_flipX", 0);
                leftWorldRenderer.material.SetFloat("_offsetX", 0.25f);

                rightWorldRenderer.material.SetFloat("_clipped", 0);
                rightWorldRenderer.material.SetFloat("_clipUVMinX", 0);
                rightWorldRenderer.material.SetFloat("_clipUVMaxX", 1);
                rightWorldRenderer.material.SetFloat("_flipX", 0);
                rightWorldRenderer.material.SetFloat("_offsetX", 0.25f);
                break;
            case BellaVan.RenderingType.Video180Stereo:
            case BellaVan.RenderingType.Video360Stereo:
                leftWorldRenderer.material.SetFloat("_clipped", 1);
                leftWorldRenderer.material.SetFloat("_clipUVMinX", 0);
                leftWorldRenderer.material.SetFloat("_clipUVMaxX", 0.5f);
                leftWorldRenderer.material.SetFloat("_flipX", 0);
                leftWorldRenderer.material.SetFloat("_offsetX", 0);

                rightWorldRenderer.material.SetFloat("_clipped", 1);
                rightWorldRenderer.material.SetFloat("_clipUVMinX", 0);
                rightWorldRenderer.material.SetFloat("_clipUVMaxX", 0.5f);
                rightWorldRenderer.material.SetFloat("_flipX", 0);
                rightWorldRenderer.material.SetFloat("_offsetX", 0.5f);
                break;
            // Flat types leave the sphere materials as ClearTexture left them.
            case BellaVan.RenderingType.Video2D:
                break;
            case BellaVan.RenderingType.Image2D:
                break;
        }
    }

    /// <summary>
    /// Video types show both 2D panels only outside Cardboard. Image types never show the playback
    /// controls and show the display components only outside Cardboard.
    /// </summary>
    private void SetPlayback2DControlsVisibility() {
        switch (renderingType) {
            case BellaVan.RenderingType.Video360Mono:
            case BellaVan.RenderingType.Video360Stereo:
            case BellaVan.RenderingType.Video180Mono:
            case BellaVan.RenderingType.Video180Stereo:
            case BellaVan.RenderingType.Video2D:
                if (CardboardEnabled) {
                    displayComponents2D.gameObject.SetActive(false);
                    playbackControls2D.gameObject.SetActive(false);
                }
                else {
                    displayComponents2D.gameObject.SetActive(true);
                    playbackControls2D.gameObject.SetActive(true);
                }

                break;
            case BellaVan.RenderingType.Image2D:
            case BellaVan.RenderingType.Image2DPanorama:
            case BellaVan.RenderingType.Image360Mono:
            case BellaVan.RenderingType.Image360Stereo:
                if (CardboardEnabled) {
                    displayComponents2D.gameObject.SetActive(false);
                }
                else {
                    displayComponents2D.gameObject.SetActive(true);
                }

                playbackControls2D.gameObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Called at the start of InternalLoadAndPlay so the previous content's frame does not show
    /// during the load: both spheres, the plane and the canvas get textureBlank, and each sphere's
    /// clip range is set to 0..0.
    /// </summary>
    private void ClearTexture()
    {
        GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);

        // Clear the texture on worls (before load)
        leftWorldRenderer.material.mainTexture = textureBlank;
        rightWorldRenderer.material.mainTexture = textureBlank;

        plane2DRenderer.material.mainTexture = textureBlank;
        playerCanvas2DRawImage.texture = textureBlank;

        // Clip to none
        leftWorldRenderer.material.SetFloat("_clipped", 1);
        leftWorldRenderer.material.SetFloat("_clipUVMinX", 0);
        leftWorldRenderer.material.SetFloat("_clipUVMaxX", 0);

        rightWorldRenderer.material.SetFloat("_clipped", 1);
        rightWorldRenderer.material.SetFloat("_clipUVMinX", 0);
        rightWorldRenderer.material.SetFloat("_clipUVMaxX", 0);
    }

    /// <summary>
    /// Detaching the targetTexture makes each BellaVan eye camera render to the screen again;
    /// nothing is released if no texture is set.
    /// </summary>
    public void ReleaseCameraTexture() {
        if (bellavanVRLeftCam.targetTexture != null)
            bellavanVRLeftCam.targetTexture = null;

        if (bellavanVRRightCam.targetTexture != null)
            bellavanVRRightCam.targetTexture = null;
    }

    /// <summary>
    /// Flips the BellaVan camera's VR mode through CardboardEnabled so the setter refreshes every
    /// view that depends on it; on native VR nothing changes.
    /// </summary>
    private void ToggleCardboard() {
        if (VRUtils.isNativeVR()) {
            // VR Device doesn't need to enable cardboard mode
        }
        else {
            CardboardEnabled = !bellavanVRCam.VRModeEnabled;
        }
    }

    /// <summary>
    /// Runs every frame in this order: ad timeout, skip and flip-screen visibility, position and
    /// texture refresh, head-following for controls, dialogs and end card, animations, bar fading,
    /// retical, play state, progress and time, touch drag, world rotation, and VAST tracking.
    /// </summary>
    void Update() {
        // Handle load failed
        if (AdMode) {
            // In ad mode, if no first frame has arrived 5 s after play started, OnError fires once
            // with code 5, and playingMedia is cleared until the next play.
            if ((Time.time - timeStartPlayStamp) > 5.0f && playingMedia && !videoFirstFrameReady) {
                // Load timeout > 5s, trigger load failed
                playingMedia = false;
                if (OnError != null)
                    OnError(5, "Load Ad Timeout");
            }
        }

        // The overlay skip button needs ad mode, a positive skip time, a position past it, and no
        // end card. With a 5 s skip time, SkippableAfter is 5000 and the button appears once the
        // position passes 5000 ms.
        btnSkipAdOverlay.gameObject.SetActive(!isEndCardShown && AdMode && SkippableAfter > 0 && CurrentVideoPosition > SkippableAfter);
        // The flip-screen hint shows only in Cardboard mode while the screen is portrait.
        imgFlipScreen.gameObject.SetActive(isInVRMode() && !VRUtils.isNativeVR() && Screen.width < Screen.height);

		CurrentVideoPosition = movieTexturePlayerCtrl.GetSeekPosition();
        // Both calls run every frame; the texture refresh returns early before the first frame,
        // and the canvas resize returns early while the screen size is unchanged.
        ReloadMovieTextureIfNeeded();
        RefreshPlayerCanvas2DDimension();

        RefreshBtnSkipAd2DVisibility();

        // Get head pose
        Vector3 headPoseAngles = GetHeadPoseAngles();

        playbackControls3DController.HeadPoseY = headPoseAngles.y;
        // Controls, dialogs and the end card each turn toward the head only when the magnitude of
        // AngleHelpers.AngleDiff between the head yaw and their own yaw exceeds 30, so small head
        // movements leave them in place.
        if (playbackControls3DController.Visible) {
            // Detemine if playbackControls3DController should be rotated
            float angleDiff = AngleHelpers.AngleDiff(headPoseAngles.y, playbackControls3DController.gameObject.transform.rotation.eulerAngles.y);
            if (Mathf.Abs(angleDiff) > 30.0f) { // 30 degree
                playbackControls3DController.RotateControlsToAngle(headPoseAngles.y);
            }
        }

        // Detemine if dialogs should be rotated
        if (popupAlertArea3D.activeSelf) {
            float angleDiff = AngleHelpers.AngleDiff(headPoseAngles.y, popupAlertArea3D.gameObject.transform.rotation.eulerAngles.y);
            if (Mathf.Abs(angleDiff) > 30.0f) { // 30 degree
                RotateDialogsToAngle(headPoseAngles.y);
            }
        }

        // Detemine if end card should be rotated
        if (endCardArea3D.activeSelf) {
            float angleDiff = AngleHelpers.AngleDiff(headPoseAngles.y, endCardArea3D.gameObject.transform.rotation.eulerAngles.y);
            if (Mathf.Abs(angleDiff) > 30.0f) { // 30 degree
                RotateEndCard3DToAngle(headPoseAngles.y);
            }
        }
        
        // Do rotation animation
        if (dialogRotating) {
            float rotateTime = Time.time - dialogRotationStartTime;
            dialogRotateTargetAngle = dialogRotateStartAngle + AngleHelpers.AngleDiff(headPoseAngles.y, dialogRotateStartAngle);
            popupAlertArea3D.transform.rotation = Quaternion.Euler(0, Mathf.Lerp(dialogRotateStartAngle, dialogRotateTargetAngle, AnimationUtils.EaseInEaseOut(rotateTime * 2.0f)), 0);

            if (rotateTime >= 0.5f) {
                dialogRotating = false;
            }
        }

        // Same 0.5 s animation for the end card area, tracking the head yaw the same way.
        if (endCard3DRotating) {
            float rotateTime = Time.time - endCard3DRotationStartTime;
            endCard3DRotateTargetAngle = endCard3DRotateStartAngle + AngleHelpers.AngleDiff(headPoseAngles.y, endCard3DRotateStartAngle);
            endCardArea3D.transform.rotation = Quaternion.Euler(0, Mathf.Lerp(endCard3DRotateStartAngle, endCard3DRotateTargetAngle, AnimationUtils.EaseInEaseOut(rotateTime * 2.0f)), 0);

            if (rotateTime >= 0.5f) {
                endCard3DRotating = false;
            }
        }

        // If Retical is fading
        if (reticalFading) {
            float fadeTime = Time.time - reticalFadingStartTime;

            SpriteRenderer spriteRenderer = normalCamRetical.GetComponent<Renderer>() as SpriteRenderer;
            spriteRenderer.color = new Color(1f, 1f, 1f, Mathf.Lerp(reticalFadeStartAlpha, reticalFadeStopAlpha, AnimationUtils.EaseInEaseOut(fadeTime * 4.0f)));

            spriteRenderer = bellavanVRCamRetical.GetComponent<Renderer>() as SpriteRenderer;
            spriteRenderer.color = new Color(1f, 1f, 1f, Mathf.Lerp(reticalFadeStartAlpha, reticalFadeStopAlpha, AnimationUtils.EaseInEaseOut(fadeTime * 4.0f)));

            if (fadeTime >= 0.25f) {
                reticalFading = false;
            }
        }

        // Showing playback controller in VR mode
        if (isInVRMode()) {
            if (headPoseAngles.x >= 15 && headPoseAngles.x <= 60) {
                if (!playbackControls3DController.IsVisible()) {
                    playbackControls3DController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, headPoseAngles.y, 0));
                }

                playbackControls3DController.FadeInLowerBarArea();
            }
            else if (playbackControls3DController.IsLowerAreaShown() && !playbackControls3DController.PlaybackControlsShowing) {
                playbackControls3DController.FadeOutLowerBarArea();
            }

            // Looking up shows the upper bar; the controls turn toward the head only while they
            // are hidden and the 3D ad logo is not active.
            if (headPoseAngles.x <= 350 && headPoseAngles.x >= 305) {
                // Rotate only visible is false and logoAd3D *hide*
                if (!playbackControls3DController.IsVisible() && !logoAd3D.gameObject.activeSelf) { 
                    playbackControls3DController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, headPoseAngles.y, 0));
                }

                playbackControls3DController.FadeInUpperBarArea();
            }
            else if (playbackControls3DController.IsUpperAreaShown()) {
                playbackControls3DController.FadeOutUpperBarArea();
            }
        }

        // Auto hide retical unless looking down or up at the bars, or at the end card (news
        // reported vertigo triggered by retical)
        var shouldShowRetical = ((headPoseAngles.x >= 10 && headPoseAngles.x <= 60) || (headPoseAngles.x <= 350 && headPoseAngles.x >= 305));
        // In 2D mode the downward band starts at 3 degrees instead of 10, so the retical appears
        // with less downward tilt.
        if (BellaVan.RenderingTypeExtensions.IsIn2DMode(renderingType))
            shouldShowRetical = ((headPoseAngles.x >= 3 && headPoseAngles.x <= 60) || (headPoseAngles.x <= 350 && headPoseAngles.x >= 305));
        if (isEndCardShown)
            shouldShowRetical = true;

        // Outside VR mode the retical always fades out.
        if (shouldShowRetical && isInVRMode()) {
            FadeInRetical();
        }
        else {
            FadeOutRetical();
        }

        // Check state
        if (movieTexturePlayerCtrl.GetCurrentState() == IMovieTextureEngineState.PLAYING) {
            btnPlay.gameObject.SetActive(false);
            btnPlayBig.gameObject.SetActive(false);
            btnPause.gameObject.SetActive(true);
            playbackControls3DController.Playing = true;
        }
        else {
            btnPlay.gameObject.SetActive(true);
            btnPlayBig.gameObject.SetActive(videoFirstFrameReady);
            btnPause.gameObject.SetActive(false);
            playbackControls3DController.Playing = false;
        }

        // A Screen.dpi of 0 (unknown) is taken as 96, the canvas scaler's fallback.
        float screenDpi = Screen.dpi > 0 ? Screen.dpi : 96;
        RectTransform progressBarActiveRect = progressBarActive.transform as RectTransform;
        if (movieTexturePlayerCtrl.GetDuration() != 0) {
            // The bar width is the screen width converted to millimetres (inches × 25.4), scaled
            // by progress. For example, 1080 px at 540 dpi gives 50.8 mm, and at half progress it
            // is 25.4 mm.
            progressBarActiveRect.sizeDelta = new Vector2((Screen.width / screenDpi * 25.4f) * CurrentVideoPosition / movieTexturePlayerCtrl.GetDuration(), progressBarActiveRect.sizeDelta.y);
            // The 3D progress is a percentage: 30000 ms into a 120000 ms video gives 25.
            playbackControls3DController.Progress = CurrentVideoPosition * 100 / movieTexturePlayerCtrl.GetDuration();
        }
        else {
            progressBarActiveRect.sizeDelta = new Vector2(0, progressBarActiveRect.sizeDelta.y);
            playbackControls3DController.Progress = 0;
        }

        // Duplicate (for ad)
        progressBarActiveRect = progressBarActiveAd.transform as RectTransform;
        if (movieTexturePlayerCtrl.GetDuration() != 0) {
            progressBarActiveRect.sizeDelta = new Vector2((Screen.width / screenDpi * 25.4f) * CurrentVideoPosition / movieTexturePlayerCtrl.GetDuration(), progressBarActiveRect.sizeDelta.y);
            playbackControls3DController.Progress = CurrentVideoPosition * 100 / movieTexturePlayerCtrl.GetDuration();
        }
        else {
            progressBarActiveRect.sizeDelta = new Vector2(0, progressBarActiveRect.sizeDelta.y);
            playbackControls3DController.Progress = 0;
        }
        
        // Display time
        float currentTimeSec = Mathf.Floor(CurrentVideoPosition / 1000);
        float durationSec = Mathf.Floor(movieTexturePlayerCtrl.GetDuration() / 1000);

        string currentTimeSecMinStr = Mathf.Floor(currentTimeSec / 60).ToString("00");
        string currentTimeSecSecStr = (currentTimeSec % 60).ToString("00");
        string durationMinutesStr = Mathf.Floor(durationSec / 60).ToString("00");
        string durationSecondsStr = (durationSec % 60).ToString("00");
        ProgressText.text = currentTimeSecMinStr + ":" + currentTimeSecSecStr + " | " + durationMinutesStr + ":" + durationSecondsStr;

        // Handle touch
        if (!VRUtils.isNativeVR() && !bellavanVRCam.VRModeEnabled) {
            if (Input.GetMouseButton(0)) {
                if (lastMousePosition != Vector3.zero) {
                    // Each pointer position is projected onto a unit sphere. Offsets from the
                    // screen centre are scaled so the top edge sits at sin 45°, dr fixes the
                    // forward part, and dc normalizes the vector. At the top centre dx = 0, dy =
                    // dr ≈ 0.707 and dc = 1, so asin(newY) is 45 degrees.
                    float dx = Input.mousePosition.x - Screen.width / 2;
                    dx *= Mathf.Sin(Mathf.PI / 4) / (Screen.height / 2);
                    float dy = Input.mousePosition.y - Screen.height / 2;
                    dy *= Mathf.Sin(Mathf.PI / 4) / (Screen.height / 2);
                    float dr = 1 / Mathf.Sqrt(2);
                    float dc = 1f / Mathf.Sqrt(dx * dx + dy * dy + dr * dr);
                    float newX = dx * dc;
                    float newY = dy * dc;
                    float newZ = dr * dc;

                    // While the seek bar is being dragged, the point is still tracked but no
                    // rotation is applied, so scrubbing does not spin the view.
                    if (!progressSeekBar.BeingSeeked) {
                        if (lastWorldPoint != Vector3.zero) {
                            // Longitude have to under the limit
                            offsetLatitude += (Mathf.Asin(newX) - Mathf.Asin(lastWorldPoint.x)) * 180.0f / Mathf.PI;
                            offsetLongitude -= (Mathf.Asin(newY) - Mathf.Asin(lastWorldPoint.y)) * 180.0f / Mathf.PI;
                        }
                    }

                    lastWorldPoint = new Vector3(newX, newY, newZ);
                }

                lastMousePosition = Input.mousePosition;
            }
            else {
                // Releasing clears both samples so the next press starts a fresh drag without a
                // jump.
                lastMousePosition = Vector3.zero;
                lastWorldPoint = Vector3.zero;
            }
        }

        // Update world camera
        if (!VRUtils.isNativeVR()) {
            Quaternion quaternion = bellavanVRCam.Orientation;
            Vector3 newVector = quaternion * Vector3.forward;

            // The camera pitch minus the drag offset is wrapped into -180..180, then held to ±90
            // by resetting offsetLongitude. With the camera at 30 and the offset at -80, longitude
            // is 110, so the offset becomes 30-90 = -60 and the next frame's longitude is 90.
            float longitude = quaternion.eulerAngles.x - offsetLongitude;
            while (longitude > 180.0f) {
                longitude -= 360.0f;
            }
            while (longitude < -180.0f) {
                longitude += 360.0f;
            }

            if (longitude > 90.0f) {
                offsetLongitude = quaternion.eulerAngles.x - 90;
            }
            if (longitude < -90.0f) {
                offsetLongitude = 180 + quaternion.eulerAngles.x - 90;
            }

            // Updating world transform 360 video
            leftWorld.transform.rotation = Quaternion.identity;
            leftWorld.transform.Rotate(new Vector3(0, offsetLatitude, 0));
            leftWorld.transform.RotateAround(Vector3.zero, new Vector3(-newVector.z, 0, newVector.x), -offsetLongitude);

            rightWorld.transform.rotation = leftWorld.transform.rotation;
            world2D.transform.rotation = leftWorld.transform.rotation;
            radar.transform.eulerAngles = new Vector3(0, 0, -bellavanVRCam.Orientation.eulerAngles.y + offsetLatitude);
        }

        int duration = movieTexturePlayerCtrl.GetDuration();
        // VAST progress tracking runs only while a VAST ad plays. Each event fires once, 500 ms
        // before its point: for a 20000 ms ad, first quartile at 4500, midpoint at 9500, third
        // quartile at 14500 and complete at 19500. Integer division applies, so duration/4 for
        // 20001 is 5000.
        if (CurrentVideoPosition > 0 && duration > 0 && bellavanAdNetworkInternal != null) {
            if (bellavanAdNetworkInternal.vastController != null && bellavanAdNetworkInternal.vastController.isRunningVast) {
                Logger.DebugLog("VRAd", "CurrentVideoPosition => " + CurrentVideoPosition + " | videoDuration => " +duration);
                // Assuming there's about 500ms delay when MovieTexture play => first digit (position)
                int calibrationMs = 500;
                if (CurrentVideoPosition >= (duration/4)-calibrationMs) {
                    if (bellavanAdNetworkInternal.vastController.isAlreadyTrackFirstQuartile == false) {
                        bellavanAdNetworkInternal.vastController.isAlreadyTrackFirstQuartile = true;
                        bellavanAdNetworkInternal.vastController.RequestFirstQuartileTrack();    
                    }
                }
                if (CurrentVideoPosition >= (duration/2)-calibrationMs) {
                    if (bellavanAdNetworkInternal.vastController.isAlreadyTrackMidpoint == false) {
                        bellavanAdNetworkInternal.vastController.isAlreadyTrackMidpoint = true;
                        bellavanAdNetworkInternal.vastController.RequestMidpointTrack();    
                    }
                }
                if (CurrentVideoPosition >= (duration*3/4)-calibrationMs) {
                    if (bellavanAdNetworkInternal.vastController.isAlreadyTrackThirdQuartile == false) {
                        bellavanAdNetworkInternal.vastController.isAlreadyTrackThirdQuartile = true;
                        bellavanAdNetworkInternal.vastController.RequestThirdQuartileTrack();    
                    }
                }
                if (CurrentVideoPosition >= duration-calibrationMs) {
                    if (bellavanAdNetworkInternal.vastController.isAlreadyTrackComplete == false) {
                        bellavanAdNetworkInternal.vastController.isAlreadyTrackComplete = true;
                        bellavanAdNetworkInternal.vastController.RequestCompleteTrack();    
                    }
                }
            }
        }
    }

    /// <summary>
    /// After the first frame, the movie texture is reassigned every frame unless the player has
    /// ended, stopped or failed, in which case the last bound texture stays. The 2D plane and
    /// canvas are updated only for Video2D, so loaded images keep their own texture.
    /// </summary>
    private void ReloadMovieTextureIfNeeded() {
        if (!videoFirstFrameReady)
            return;

        GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);

        if (movieTexturePlayerCtrl.GetCurrentState() == IMovieTextureEngineState.END || movieTexturePlayerCtrl.GetCurrentState() == IMovieTextureEngineState.STOPPED || movieTexturePlayerCtrl.GetCurrentState() == IMovieTextureEngineState.ERROR) {
            // End or Stop
        }
        else {
            leftWorldRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
            rightWorldRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();

            if (renderingType == BellaVan.RenderingType.Video2D) {
                plane2DRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
                playerCanvas2DRawImage.texture = movieTexturePlayerCtrl.GetVideoTexture();
            }
        }
    }

    // Fix 2D plane show/hide issue for mobile, android platform
    private void RefreshPlaneAndCanvas2DVisibility() {
        // In native VR or Cardboard the 3D plane shows flat content and the screen-space canvas is
        // hidden; in flat mode it is the reverse. Other rendering types are left untouched.
        if (renderingType == BellaVan.RenderingType.Image2D || renderingType == BellaVan.RenderingType.Video2D) {
            if (VRUtils.isNativeVR()) {
                plane2DBackground.gameObject.SetActive(true);
                plane2D.gameObject.SetActive(true);
                playerCanvas2DRawImage.gameObject.SetActive(false);
            }
            else {
                if (CardboardEnabled) {
                    plane2DBackground.gameObject.SetActive(true);
                    plane2D.gameObject.SetActive(true);
                    playerCanvas2DRawImage.gameObject.SetActive(false);
                }
                else {
                    plane2DBackground.gameObject.SetActive(false);
                    plane2D.gameObject.SetActive(false);
                    playerCanvas2DRawImage.gameObject.SetActive(true);
                }
            }
        }
    }

	/// <summary>
	/// Same rule as the overlay skip button, applied to the in-world 2D button in VR or Cardboard
	/// only; flat mode hides it. For sphere types it keeps the state SwitchRenderingType gave it.
	/// </summary>
	private void RefreshBtnSkipAd2DVisibility() {
		if (renderingType == BellaVan.RenderingType.Image2D || renderingType == BellaVan.RenderingType.Video2D) {
			if (VRUtils.isNativeVR()) {
				btnSkipAd2D.gameObject.SetActive(AdMode && (SkippableAfter > 0) && (CurrentVideoPosition > (SkippableAfter)));
			}
			else {
				if (CardboardEnabled) {
					btnSkipAd2D.gameObject.SetActive(AdMode && (SkippableAfter > 0) && (CurrentVideoPosition > (SkippableAfter)));
				}
				else {
					btnSkipAd2D.gameObject.SetActive(false);
				}
			}
		}
	}

    /// <summary>
    /// VR and Cardboard use 0.45 of plane2DDimension, flat mode 0.91.
    /// </summary>
    private void RefreshPlane2DDimension() {
        if (VRUtils.isNativeVR()) {
            // Native VR
            plane2D.transform.localScale = plane2DDimension * 0.45f;
        }
        else {
            if (bellavanVRCam.VRModeEnabled) {
                // Cardboard
                plane2D.transform.localScale = plane2DDimension * 0.45f;
            }
            else {
                // Mount VR or transwall
                plane2D.transform.localScale = plane2DDimension * 0.91f;
            }
        }

        // The ad logo sits below the plane at a distance proportional to the plane's z scale. The
        // 2D skip button takes its x from the x scale and its y from the z scale. With the 16:9
        // fallback in Cardboard, x = 0.0027 and z = 0.0018, giving the button y = -0.0061 and x ≈
        // 0.00964.
        logoAd2DMode.transform.localPosition = new Vector3(0, -Mathf.Abs(plane2D.transform.localScale.z) * 0.023f / 0.003960398f, 0.02f); // Image resolution 1000x236
		btnSkipAd2D.transform.localPosition = new Vector3(0.01444f * plane2D.transform.localScale.x / 0.00288f - 0.004f + 0.0001f, -0.0061f * Mathf.Abs(plane2D.transform.localScale.z) / 0.0018f, btnSkipAd2D.transform.localPosition.z);
    }

    /// <summary>
    /// Fits the canvas to the screen while keeping the texture's aspect, using integer math. A
    /// 1920x1080 texture on a 1080x1920 portrait screen gives 1920*1920/1080 = 3413 &gt; 1080, so
    /// the canvas is 1080 by 1080*1080/1920 = 607. On a 2340x1080 landscape screen 1920 ≤ 2340, so
    /// it becomes 1920x1080.
    /// </summary>
    private void RefreshPlayerCanvas2DDimension(bool force = false) {
        Texture texture = playerCanvas2D.GetComponent<RawImage>().texture;
        if (texture == null)
            return;

        // Without force, a resize happens only when the screen size changed since the last resize;
        // callers that change the texture pass force=true.
        if (!force && currentScreenWidth == Screen.width && currentScreenHeight == Screen.height)
            return; // same, not need change

        if (texture.width * Screen.height / texture.height > Screen.width) {
            playerCanvas2D.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, (texture.height * Screen.width / texture.width));
        }
        else {
            playerCanvas2D.GetComponent<RectTransform>().sizeDelta = new Vector2((texture.width * Screen.height / texture.height), Screen.height);
        }

        // Scale for sharpcapscreen return
        if (renderingType == BellaVan.RenderingType.Image2D) {
            // Images always use a scale of 1; Video2D applies scaleCorrectionFactorY on y only
            // once a first frame exists.
            playerCanvas2D.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1); // For image scale correction change to 1
        }
        else if (renderingType == BellaVan.RenderingType.Video2D) {
            playerCanvas2D.GetComponent<RectTransform>().localScale = new Vector3(1, (videoFirstFrameReady ? scaleCorrectionFactorY : 1), 1);
        }

        currentScreenWidth = Screen.width;
        currentScreenHeight = Screen.height;
    }

    /// <summary>
    /// The ad logo shows only in ad mode inside VR: the 3D logo for sphere types and the 2D-mode
    /// logo for flat types. Other types keep their previous state.
    /// </summary>
    private void RefreshBellaVanAdLogoVisibility() {
        switch (renderingType) {
            case BellaVan.RenderingType.Video360Mono:
            case BellaVan.RenderingType.Video360Stereo:
            case BellaVan.RenderingType.Video180Mono:
            case BellaVan.RenderingType.Video180Stereo:
            case BellaVan.RenderingType.Image360Mono:
            case BellaVan.RenderingType.Image360Stereo:
                logoAd3D.gameObject.SetActive(AdMode && isInVRMode());
                logoAd2DMode.gameObject.SetActive(false);
                
                break;
            case BellaVan.RenderingType.Video2D:
            case BellaVan.RenderingType.Image2D:
            case BellaVan.RenderingType.Image2DPanorama:
                logoAd3D.gameObject.SetActive(false);
                logoAd2DMode.gameObject.SetActive(AdMode && isInVRMode());
                
                break;
        }
    }

    /// <summary>
    /// Looks up the four components on each call; callers pass the class fields, so the cached
    /// references are refreshed in place.
    /// </summary>
    private void GetWorldRenderer(out Renderer leftWorldRenderer, out Renderer rightWorldRenderer, out Renderer plane2DRenderer, out RawImage playerCanvas2DRawImage) {
        leftWorldRenderer = leftWorld.GetComponent<Renderer>();
        rightWorldRenderer = rightWorld.GetComponent<Renderer>();
        plane2DRenderer = plane2D.GetComponent<Renderer>();
        playerCanvas2DRawImage = playerCanvas2D.GetComponent<RawImage>();
    }

    /// <summary>
    /// Head Euler angles come from the XR center eye on native VR and from the BellaVan camera
    /// otherwise. Each component is in 0..360, which is why the look-up bands elsewhere use
    /// 305..350.
    /// </summary>
    private Vector3 GetHeadPoseAngles() {
        Vector3 angle;
        if (VRUtils.isNativeVR()) {
            Quaternion rotation = InputTracking.GetLocalRotation(VRNode.CenterEye);
            angle = rotation.eulerAngles;
        }
        else {
            angle = bellavanVRCam.Orientation.eulerAngles;
        }

        return angle;
    }

    // [Start] Ad mode
    public void LoadAd(int adSpaceId) {
        // Only fetches the ad. PlayAd reads the loaded adContent, so it needs OnAdLoaded to have
        // fired first. Each call replaces the previous VRAdInternal, together with its VAST
        // controller and impression flag.
        LoadingData = true;

        notificationsAlertArea3D.gameObject.SetActive(false);

        bellavanAdNetworkInternal = new VRAdInternal();
        bellavanAdNetworkInternal.OnLoaded += OnBellaVanAdNetworkLoaded;
        bellavanAdNetworkInternal.OnError += OnBellaVanAdNetworkError;

        bellavanAdNetworkInternal.Load(adSpaceId);
    }

    private void OnBellaVanAdNetworkError(int errorCode, string errorMessage) {
        Logger.DebugLog("VRPlayer", "OnBellaVanAdNetworkError Start");
        if (OnError != null)
            OnError(errorCode, errorMessage);
    }

    // Play ad
    // cardboardEnabled = Cardboard mode enabled
    public void PlayAd() {
        PlayAd(true);
    }

    /// <summary>
    /// Chooses the media by impression type. Direct plays the content id. The ad network type
    /// prefers a content id, then a VAST video URL, then the backup ad with its own skip time and
    /// end card; passback tries the content id, then VAST. VAST video always plays as Video2D. If
    /// no branch loads anything and AdMode is on, the 5 s timeout in Update reports code 5.
    /// </summary>
    public void PlayAd(bool cardboardEnabled) {
        CardboardEnabled = cardboardEnabled;
        
        BellaVan.AdContent adContent = bellavanAdNetworkInternal.adContent;
        
        // Play Ad
        Logger.DebugLog("VRAd", "PlayAd");
        // Stamped here so the ad timeout counts from PlayAd; the load paths stamp it again.
        timeStartPlayStamp = Time.time;
        playingMedia = true;

        // Skip time and end card are set before choosing the media, so the backup branch can
        // overwrite both with its own values.
        setAdSkipTime();

        setEndCard(adContent.endCard);

        switch (adContent.type) {
            case BellaVan.AdImpressionType.Direct:
                // requestTrackImpression posts at most once per LoadAd, whichever branch calls it.
                bellavanAdNetworkInternal.requestTrackImpression("Direct", "");
                LoadAndPlay(adContent.media.contentId, CardboardEnabled);
                break;
            case BellaVan.AdImpressionType.BellavanAdNetwork:
                // add source to track impression
                string bellavanSrc = "";
                if ((bellavanAdNetworkInternal.adContent.media.source != null)
                    && (bellavanAdNetworkInternal.adContent.media.source != "")
                ) {
                    bellavanSrc = bellavanAdNetworkInternal.adContent.media.source;
                }

                if (adContent.media.contentId != 0) {
                    Logger.DebugLog("VRAd", "adContent.media.contentId => " + adContent.media.contentId);
                    bellavanAdNetworkInternal.requestTrackImpression("Bellavan", bellavanSrc);
                    LoadAndPlay(adContent.media.contentId, CardboardEnabled);
                }
                else if (bellavanAdNetworkInternal.vastController != null && bellavanAdNetworkInternal.vastController.videoUrl != null) {
                    Logger.DebugLog("VRAd", "vastController.videoUrl => " + bellavanAdNetworkInternal.vastController.videoUrl);

                    // isRunningVast turns on the quartile tracking in Update. The VAST impression
                    // has its own flag, so calling PlayAd again for the same loaded ad does not
                    // resend it.
                    bellavanAdNetworkInternal.vastController.isRunningVast = true;

                    if (!bellavanAdNetworkInternal.vastController.isAlreadyTrackImpression) {
                        bellavanAdNetworkInternal.vastController.isAlreadyTrackImpression = true;
                        bellavanAdNetworkInternal.vastController.RequestImpressionTrack();    
                    }

                    bellavanAdNetworkInternal.requestTrackImpression("Bellavan", bellavanSrc);
                    
                    InternalLoadAndPlay(bellavanAdNetworkInternal.vastController.videoUrl, BellaVan.RenderingType.Video2D, CardboardEnabled);
                }
                else if (adContent.backupAdId != 0) {
                    Logger.DebugLog("VRAd", "adContent.backupAdId => " + adContent.backupAdId);

                    setBackupAdSkipTime();

                    setEndCard(adContent.backupAdEndCard);

                    bellavanAdNetworkInternal.requestTrackImpression("BackupAd", "");
                    LoadAndPlay(adContent.backupAdId, CardboardEnabled);
                }
                break;
            case BellaVan.AdImpressionType.Passback:
                if (adContent.media.contentId != 0) {
                    Logger.DebugLog("VRAd", "adContent.media.contentId => " + adContent.media.contentId);
                    bellavanAdNetworkInternal.requestTrackImpression("Passback", "");
                    LoadAndPlay(adContent.media.contentId, CardboardEnabled);
                }
                else if (bellavanAdNetworkInternal.vastController != null && bellavanAdNetworkInternal.vastController.videoUrl != null) {
                    Logger.DebugLog("VRAd", "vastController.videoUrl => " + bellavanAdNetworkInternal.vastController.videoUrl);
                    bellavanAdNetworkInternal.requestTrackImpression("Passback", "");

                    bellavanAdNetworkInternal.vastController.isRunningVast = true;

                    if (!bellavanAdNetworkInternal.vastController.isAlreadyTrackImpression) {
                        bellavanAdNetworkInternal.vastController.isAlreadyTrackImpression = true;
                        bellavanAdNetworkInternal.vastController.RequestImpressionTrack();    
                    }

                    InternalLoadAndPlay(bellavanAdNetworkInternal.vastController.videoUrl, BellaVan.RenderingType.Video2D, CardboardEnabled);
                }
                break;
        }
    }

    /// <summary>
    /// A null end card resets to the default: no end card, an empty CTA text and "Learn More" as
    /// the notification label.
    /// </summary>
    private void setEndCard(BellaVan.AdEndCard endCard) {
        if (endCard != null) {
            SetEndCardInformation(
                true,
                endCard.img,
                endCard.cta.text,
                endCard.cta.action,
                endCard.notificationText
            );
        }
        else {
            SetEndCardInformation(false, null, "", null, "Learn More");
        }
    }

    /// <summary>
    /// Seconds from the ad become the milliseconds SkippableAfter uses: 5 becomes 5000.
    /// Non-skippable ads and a skip time of 0 both give 0, which keeps both skip buttons here
    /// hidden.
    /// </summary>
    private void setAdSkipTime() {
        BellaVan.AdContent adContent = bellavanAdNetworkInternal.adContent;
        if (adContent.skippable) {
            if (adContent.skipTime != 0) {
                SkippableAfter = adContent.skipTime * 1000;
            }
            else {
                SkippableAfter = 0;
            }
        }
        else {
            SkippableAfter = 0;
        }
    }

    /// <summary>
    /// Same conversion, using the backup ad's own skippable flag and skip time.
    /// </summary>
    private void setBackupAdSkipTime() {
        BellaVan.AdContent adContent = bellavanAdNetworkInternal.adContent;
        if (adContent.backupAdSkippable) {
            if (adContent.backupAdSkipTime != 0) {
                SkippableAfter = adContent.backupAdSkipTime * 1000;
            }
            else {
                SkippableAfter = 0;
            }
        }
        else {
            SkippableAfter = 0;
        }
    }

    private void OnBellaVanAdNetworkLoaded() {
        Logger.DebugLog("VRAd", "OnBellaVanAdNetworkLoaded");
        if (OnAdLoaded != null) {
            Logger.DebugLog("VRAd", "OnBellaVanAdNetworkLoaded->OnAdloaded");
            OnAdLoaded();
        }
    }

    /// <summary>
    /// Plays the loaded ad with the current Cardboard state.
    /// </summary>
    private void OnBellaVanAdNetworkLoadedAndPlay() {
        Logger.DebugLog("VRAd", "OnBellaVanAdNetworkLoadedAndPlay");
        PlayAd(CardboardEnabled);
    }
    // [End] Ad mode

    public void LoadAndPlay(int contentId) {
        LoadAndPlay(contentId, CardboardEnabled);
    }

    /// <summary>
    /// Starts the two-step content load: VRPlayerInternal fetches the content JSON, then
    /// OnBellaVanVRPlayerLoaded picks a URL and calls InternalLoadAndPlay.
    /// </summary>
    public void LoadAndPlay(int contentId, bool cardboardEnabled) {
        CardboardEnabled = cardboardEnabled;

        LoadingData = true;

        timeStartPlayStamp = Time.time;
        playingMedia = true;

        notificationsAlertArea3D.gameObject.SetActive(false);

        // Seeking stays off until the first-frame event decides it.
        progressSeekBar.Seekable = false;

        Logger.DebugLog("VRPlayer", "LoadAndPlay");
        bellavanVRPlayerInternal = new VRPlayerInternal();
        bellavanVRPlayerInternal.OnLoaded += OnBellaVanVRPlayerLoaded;
        bellavanVRPlayerInternal.OnError += OnBellaVanVRPlayerError;

        bellavanVRPlayerInternal.Load(contentId);
    }

    /// <summary>
    /// Errors go to OnError first, then to a dialog whose close button unloads the player.
    /// </summary>
    private void OnBellaVanVRPlayerError(int errorCode, string errorMessage) {
        Logger.DebugLog("VRPlayer", "OnBellaVanVRPlayerError Start");

        if (OnError != null)
            OnError(errorCode, errorMessage);
        
        Logger.DebugLog("VRPlayer", "OnBellaVanVRPlayerError OnError");

        Alert(errorMessage, delegate() {
            Unload();
        });
    }

    /// <summary>
    /// 720p is preferred, with 480p as the fallback; the content's own rendering type string picks
    /// the scene layout.
    /// </summary>
    private void OnBellaVanVRPlayerLoaded() {
        // Get Media url
        string movieTexturePlayerCtrlUrl = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality(BellaVan.VideoQualityType.Quality720P);
        if (movieTexturePlayerCtrlUrl == null)
            movieTexturePlayerCtrlUrl = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality(BellaVan.VideoQualityType.Quality480P);

        // Play
        InternalLoadAndPlay(movieTexturePlayerCtrlUrl, bellavanVRPlayerInternal.mediaRenderingType, CardboardEnabled);
    }

    private void InternalLoadAndPlay(string strFileName, BellaVan.RenderingType renderingType) {
        InternalLoadAndPlay(strFileName, renderingType, CardboardEnabled);
    }

    /// <summary>
    /// Order matters here. Textures are blanked and the scene switched before the old media is
    /// unloaded and the new one loaded. videoFirstFrameReady is cleared so Update stops rebinding
    /// the old texture and the timeout watches the new load.
    /// </summary>
    private void InternalLoadAndPlay(string strFileName, BellaVan.RenderingType renderingType, bool cardboardEnabled) {
        ClearTexture();
        SwitchRenderingType(renderingType);

        // movieTexturePlayerCtrl unload
        movieTexturePlayerCtrl.Unload();

        // Initial value for movieTexturePlayerCtrl loaded
        videoFirstFrameReady = false;

        // Initial value for play timeout detection
        timeStartPlayStamp = Time.time;
        playingMedia = true;

        // Disable seek on load
        progressSeekBar.Seekable = false;

        // Setup cardboardEnabled
        CardboardEnabled = cardboardEnabled;

        switch (renderingType) {
            // Sphere video keeps the loading UI up until the first-frame event, which also binds
            // the texture and sets clipping.
            case BellaVan.RenderingType.Video360Mono:
            case BellaVan.RenderingType.Video360Stereo:
            case BellaVan.RenderingType.Video180Mono:
            case BellaVan.RenderingType.Video180Stereo:
                playbackControls3DController.ContentIsVideo = true;
                playbackControls3DController.VideoIsReady = false;

                LoadingData = true;
                // Reset timeout
                timeStartPlayStamp = Time.time;
                playingMedia = true;
                notificationsAlertArea3D.gameObject.SetActive(false);

                movieTexturePlayerCtrl.Load(strFileName);
                // Wait for the video load to start playing
                // Wait until the video ready is called
                // Reset and update plane2D dimension
                break;
            // Images show the loading texture on the fallback 16:9 plane. ImageLoader then
            // replaces it and resizes the plane with the same aspect test as video, without the
            // scale correction factor.
            case BellaVan.RenderingType.Image2D:
                playbackControls3DController.ContentIsVideo = false;
                playbackControls3DController.VideoIsReady = false;

                LoadingData = false;

                plane2DDimension = new Vector3(0.006f, 0.004f, 0.004f); // Fallback 16:9 | long x , height y , wide z

                plane2D.GetComponent<Renderer>().material.mainTexture = Resources.Load("loadingimg") as Texture;
                playerCanvas2DRawImage.texture = Resources.Load("loadingimg") as Texture;

                RefreshPlane2DDimension();
                RefreshPlayerCanvas2DDimension(true);

                // Wait for the image to be loaded by ImageLoader if update this   
                StartCoroutine(ImageLoader.LoadTexture(strFileName, delegate(Texture texture) {
                    // Update plane2D dimension
                    if (texture.width * 4 / texture.height > 6) {
                        // Defaut dimension 21:9
                        plane2DDimension = new Vector3(0.006f, 0.004f, (texture.height * 0.006f / texture.width));
                        RefreshPlane2DDimension();
                    }
                    else {
                        // Update by x if it is narrower than 21:9 - 2016-08-17
                        // Scale with original ratio - 2016-08-23
                        plane2DDimension = new Vector3((texture.width * 0.004f / texture.height), 0.004f, 0.004f);
                        RefreshPlane2DDimension();
                    }

                    plane2D.GetComponent<Renderer>().material.mainTexture = texture;
                    playerCanvas2DRawImage.texture = texture;
                    RefreshPlayerCanvas2DDimension(true);
                }));
                // Image loaded
                break;
            // 2D video hides the spinner at once and shows the loading texture on the plane and
            // canvas until the first frame replaces it.
            case BellaVan.RenderingType.Video2D:
                playbackControls3DController.ContentIsVideo = true;
                playbackControls3DController.VideoIsReady = false;

                LoadingData = false;

                plane2DDimension = new Vector3(0.006f, 0.004f, 0.004f); // Fallback 16:9 | long x , height y , wide z

                plane2D.GetComponent<Renderer>().material.mainTexture = Resources.Load("loadingimg") as Texture;
                playerCanvas2DRawImage.texture = Resources.Load("loadingimg") as Texture;

                RefreshPlane2DDimension();
                RefreshPlayerCanvas2DDimension(true);

                movieTexturePlayerCtrl.Load(strFileName);

                // Wait for the video load to start playing
                // Wait until the video ready is called
                // Reset and update plane2D dimension

                break;
            // Panorama and 360 image types only reset the control flags; nothing is loaded for
            // them here.
            case BellaVan.RenderingType.Image2DPanorama:
            case BellaVan.RenderingType.Image360Mono:
            case BellaVan.RenderingType.Image360Stereo:
                playbackControls3DController.ContentIsVideo = false;
                playbackControls3DController.VideoIsReady = false;
                break;
        }
    }

    // Play Controls
    public void Play() {
        movieTexturePlayerCtrl.Play();
    }

    public void Pause() {
        movieTexturePlayerCtrl.Pause();
    }

    public void Stop() {
        movieTexturePlayerCtrl.Stop();
    }

    /// <summary>
    /// Unloads the movie and raises OnUnloaded; the scene, mode and end card state stay as they
    /// are.
    /// </summary>
    public void Unload() {
        movieTexturePlayerCtrl.Unload();

        if (OnUnloaded != null)
            OnUnloaded();
    }


    IEnumerator UnloadAfterSecondsRoutine(float seconds) {
        yield return new WaitForSeconds(seconds);
        Unload();
    }

    private void UnloadAfterSeconds(float seconds) {
        StartCoroutine(UnloadAfterSecondsRoutine(seconds));
    }

    /// <summary>
    /// Native VR resets tracking and puts the controls and dialog area at yaw 0. Otherwise the
    /// current camera yaw becomes offsetLatitude, the pitch offset is cleared, and the controls and
    /// dialogs turn to that yaw, so the content's front faces where the user is looking.
    /// </summary>
    public void Recenter() {
        if (VRUtils.isNativeVR()) {
            InputTracking.Recenter();
            playbackControls3DController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
            popupAlertArea3D.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));
        }
        else {
            offsetLatitude = bellavanVRCam.Orientation.eulerAngles.y;
            offsetLongitude = 0;
            playbackControls3DController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0, bellavanVRCam.Orientation.eulerAngles.y, 0));
            popupAlertArea3D.transform.rotation = Quaternion.Euler(new Vector3(0, bellavanVRCam.Orientation.eulerAngles.y, 0));
        }
    }

    IEnumerator RecenterRoutine() {
        yield return null; // Wait Content to stable
        Recenter();
    }

    /// <summary>
    /// Setting true shows every loading indicator and hides both dialogs; setting false only hides
    /// the indicators.
    /// </summary>
    public bool LoadingData {
        get {
            return _LoadingData;
        }
        set {
            _LoadingData = value;
            loading2D.SetActive(_LoadingData);
            loading2DText.gameObject.SetActive(_LoadingData);
            loading3D.SetActive(_LoadingData);
            loading3DText.gameObject.SetActive(_LoadingData);
            if (value) {
                dialog2D.SetActive(false);
                dialog3D.SetActive(false);
            }
        }
    }
    private bool _LoadingData = false;

    /// <summary>
    /// VR mode means native VR or Cardboard; the CardboardEnabled getter already returns true on
    /// native VR.
    /// </summary>
    private bool isInVRMode() {
        if (VRUtils.isNativeVR()) {
            return true;
        }
        else {
            return CardboardEnabled;
        }
    }

    /// <summary>
    /// Reads true on native VR whatever was assigned. The setter reapplies all mode-dependent
    /// state: camera VR mode, the yaw reset when Cardboard turns on, 3D control visibility (off
    /// while the end card shows), plane and canvas sizes, skip buttons, dialog areas, ad logo and
    /// end card area. Assigning the current value refreshes all of these.
    /// </summary>
    public bool CardboardEnabled {
        get { return bellavanVRCam.VRModeEnabled || VRUtils.isNativeVR(); }
        set {
            if (VRUtils.isNativeVR()) {
                // VR Device doesn't need to enable cardboard mode
                bellavanVRCam.VRModeEnabled = false;
                playbackControls3DController.Visible = !isEndCardShown;
            }
            else {
                bellavanVRCam.VRModeEnabled = value;
                if (bellavanVRCam.VRModeEnabled) {
                    // Turning Cardboard on rebases the yaw offset on the current camera yaw and
                    // clears the pitch offset, so the view keeps facing the same way.
                    offsetLatitude = bellavanVRCam.Orientation.eulerAngles.y;
                    offsetLongitude = 0;

                    leftWorld.transform.rotation = Quaternion.identity;
                }
                playbackControls3DController.Visible = bellavanVRCam.VRModeEnabled && (!isEndCardShown);

                if (!bellavanVRCam.VRModeEnabled) {
                    playbackControls3DController.CloseVrMenu();
                }
            }

            // Change 2D Controls visibility
            SetPlayback2DControlsVisibility();
            playbackControls3DController.CardboardEnabled = CardboardEnabled;

            RefreshPlane2DDimension();
            RefreshPlayerCanvas2DDimension(true);
            RefreshPlaneAndCanvas2DVisibility();
            RefreshBtnSkipAd2DVisibility();

            popupAlertArea3D.gameObject.SetActive(isInVRMode());
            popupAlertArea2D.gameObject.SetActive(!isInVRMode());

            RefreshBellaVanAdLogoVisibility();

            RefreshEndCardAreaVisibility();
        }
    }

    /// <summary>
    /// Swaps the normal logo and progress bar for the ad versions and hides the back button in ad
    /// mode. Both skip buttons are hidden until the position checks in Update and
    /// RefreshBtnSkipAd2DVisibility show them again.
    /// </summary>
    public bool AdMode {
        get {
            return _AdMode;
        }
        set {
            _AdMode = value;
            playbackControls3DController.AdMode = value;
            if (value) {
                btnLogo.gameObject.SetActive(false);
                btnLogoAd.gameObject.SetActive(true);
                progressBarActive.gameObject.SetActive(false);
                progressBarActiveAd.gameObject.SetActive(true);
                
            }
            else {
                btnLogo.gameObject.SetActive(true);
                btnLogoAd.gameObject.SetActive(false);
                progressBarActive.gameObject.SetActive(true);
                progressBarActiveAd.gameObject.SetActive(false);
            }
			btnBack.gameObject.SetActive(!value);
            logoAd3D.gameObject.SetActive(value && isInVRMode());
			btnSkipAd2D.gameObject.SetActive(false);
			btnSkipAdOverlay.gameObject.SetActive(false);
            RefreshBellaVanAdLogoVisibility();
        }
    }
    private bool _AdMode = false;

	/// <summary>
	/// Time in milliseconds, mirrored into the 3D controls; 0 means the ad is not skippable.
	/// </summary>
	public int SkippableAfter {
		get {
			return _SkippableAfter;
		}
		set {
			_SkippableAfter = value;
            playbackControls3DController.SkippableAfter = value;
		}
	}
	private int _SkippableAfter = 0;

    // Ad end card
    private void LaunchEndCard() {
        // With no end card, the ad closes and unloads at once. Otherwise the card shows in 2D or
        // 3D according to VR mode, and the 3D controls are hidden.
        if (!endCardNeeded) {
            BtnEndCardAdNotNowClicked();
        }
        else {
            isEndCardShown = true;
            playbackControls3DController.Visible = false;

            RefreshEndCardAreaVisibility();
        }
    }

    /// <summary>
    /// Reassigning CardboardEnabled reruns its setter, which shows the 3D controls again now that
    /// isEndCardShown is false.
    /// </summary>
    private void CloseEndCard() {
        isEndCardShown = false;
        CardboardEnabled = CardboardEnabled;

        RefreshEndCardAreaVisibility();
    }

    /// <summary>
    /// Stores the card data and shows the placeholder banner at once; ImageLoader replaces it when
    /// the download finishes. The download starts only while this object is active, because Unity
    /// cannot start a coroutine on an inactive object.
    /// </summary>
    public void SetEndCardInformation(bool endCardNeeded, string endCardImageUrl = null, string endCardCTAText = "", string endCardCTAActionUrl = null, string endCardNotificationLabel = "Learn More") {
        this.endCardNeeded = endCardNeeded;
        this.endCardImageUrl = endCardImageUrl;
        this.endCardCTAText = endCardCTAText;
        this.endCardCTAActionUrl = endCardCTAActionUrl;
        this.endCardNotificationLabel = endCardNotificationLabel;

        btnEndCardCTAText.text = this.endCardCTAText;
        btnEndCardCTA3DText.text = this.endCardCTAText;

        endCardBannerImage3D.GetComponent<Renderer>().material.mainTexture = Resources.Load("placeholderbannerimg") as Texture;
        endCardBannerImage2D.texture = Resources.Load("placeholderbannerimg") as Texture;

        // Wait for the image to be loaded by ImageLoader
        if (this.endCardImageUrl != null && this.gameObject.activeSelf) {
            StartCoroutine(ImageLoader.LoadTexture(this.endCardImageUrl, delegate(Texture texture) {
                endCardBannerImage3D.GetComponent<Renderer>().material.mainTexture = texture;
                endCardBannerImage2D.texture = texture;
            }));
        }
    }

    /// <summary>
    /// Reapplies the stored values, which restarts the banner download if the object is active now.
    /// </summary>
    public void RefreshEndCardInformation() {
        SetEndCardInformation(endCardNeeded, endCardImageUrl, endCardCTAText, endCardCTAActionUrl, endCardNotificationLabel);
    }

    /// <summary>
    /// While the card is shown, the 3D area is used in VR mode and the 2D area otherwise; both are
    /// hidden when it is not shown.
    /// </summary>
    private void RefreshEndCardAreaVisibility() {       
        if (isEndCardShown) {
            endCardArea2D.gameObject.SetActive(!isInVRMode());
            endCardArea3D.gameObject.SetActive(isInVRMode());
        }
        else {
            endCardArea2D.gameObject.SetActive(false);
            endCardArea3D.gameObject.SetActive(false);
        }
    }

    // VR dialog
    private void Alert(string text, ClickAction callback = null) {
        // Replaces the loading indicators with both the 2D and the 3D dialog; which one is seen
        // depends on the active alert area. A new Alert replaces any pending callback without
        // running it.
        loading2D.gameObject.SetActive(false);
        loading3D.gameObject.SetActive(false);

        dialog2D.gameObject.SetActive(true);
        dialog2DText.GetComponent<Text>().text = text;
        dialog3D.gameObject.SetActive(true);
        dialog3DText.GetComponent<TextMesh>().text = text;

        alertDialogCallback = callback;
    }

    /// <summary>
    /// The callback is cleared after it runs, so it fires at most once per Alert.
    /// </summary>
    private void CloseAlertDialog() {
        dialog2D.gameObject.SetActive(false);
        dialog3D.gameObject.SetActive(false);

        if (alertDialogCallback != null) {
            alertDialogCallback();
            alertDialogCallback = null;
        }
    }

    /// <summary>
    /// The alert counts as visible only when the dialog for the current mode is active.
    /// </summary>
    public bool IsAlertVisible() {
        return (!isInVRMode() && dialog2D.gameObject.activeSelf) || (isInVRMode() && dialog3D.gameObject.activeSelf);
    }

    // Cardboard Menu animation
    private bool dialogRotating = false;
    private bool endCard3DRotating = false;

    /// <summary>
    /// Starts the 0.5 s turn unless one is already running; Update moves popupAlertArea3D and
    /// recomputes the target. The start angle is read from dialog3D's yaw.
    /// </summary>
    public void RotateDialogsToAngle(float newAngle) {
        if (dialogRotating)
            return;

        dialogRotateStartAngle = dialog3D.transform.rotation.eulerAngles.y;
        dialogRotationStartTime = Time.time;
        dialogRotateTargetAngle = dialogRotateStartAngle + AngleHelpers.AngleDiff(newAngle, dialogRotateStartAngle);
        dialogRotating = true;
    }

    /// <summary>
    /// Same as RotateDialogsToAngle, for the end card area.
    /// </summary>
    public void RotateEndCard3DToAngle(float newAngle) {
        if (endCard3DRotating)
            return;

        endCard3DRotateStartAngle = endCardArea3D.transform.rotation.eulerAngles.y;
        endCard3DRotationStartTime = Time.time;
        endCard3DRotateTargetAngle = endCard3DRotateStartAngle + AngleHelpers.AngleDiff(newAngle, endCard3DRotateStartAngle);
        endCard3DRotating = true;
    }

    /// <summary>
    /// Both fade methods return early when the retical is already in the target state. Otherwise
    /// they set the start alpha on both sprites, flip isReticalVisible and leave the rest of the
    /// fade to Update.
    /// </summary>
    public void FadeInRetical() {
        if (isReticalVisible)
            return;

        reticalFading = true;
        reticalFadeStartAlpha = 0f;
        reticalFadeStopAlpha = 1f;
        reticalFadingStartTime = Time.time;

        SpriteRenderer spriteRenderer = normalCamRetical.GetComponent<Renderer>() as SpriteRenderer;
        spriteRenderer.color = new Color(1f, 1f, 1f, reticalFadeStartAlpha);

        spriteRenderer = bellavanVRCamRetical.GetComponent<Renderer>() as SpriteRenderer;
        spriteRenderer.color = new Color(1f, 1f, 1f, reticalFadeStartAlpha);

        isReticalVisible = true;
    }

    public void FadeOutRetical() {
        if (!isReticalVisible)
            return;

        reticalFading = true;
        reticalFadeStartAlpha = 1f;
        reticalFadeStopAlpha = 0f;
        reticalFadingStartTime = Time.time;

        SpriteRenderer spriteRenderer = normalCamRetical.GetComponent<Renderer>() as SpriteRenderer;
        spriteRenderer.color = new Color(1f, 1f, 1f, reticalFadeStartAlpha);

        spriteRenderer = bellavanVRCamRetical.GetComponent<Renderer>() as SpriteRenderer;
        spriteRenderer.color = new Color(1f, 1f, 1f, reticalFadeStartAlpha);
        isReticalVisible = false;
    }
    private float reticalFadeStartAlpha = 0f;
    private float reticalFadeStopAlpha = 0f;
    private bool reticalFading = false;
    private float reticalFadingStartTime = 0f;

    public delegate void ClickAction();
    public delegate void ErrorAction(int errorCode, string errorMessage);
    public delegate void AdLoadedAction();

    /// <summary>
    /// Fetches one content record as JSON by id and exposes its media URLs and its rendering type.
    /// </summary>
    public class VRPlayerInternal {
        public event LoadAction OnLoaded;
        public event ErrorAction OnError;

        public BellaVan.Content content {
            get { return _content; }
            set { _content = value; }
        }

        private BellaVan.Content _content;

        /// <summary>
        /// A negative id fails at once with code 7. Otherwise a temporary GameObject with
        /// EmptyScript hosts the request coroutine and is destroyed in both the success and the
        /// failure callback. A null response text reports code 7 and suppresses OnLoaded.
        /// </summary>
        public void Load(int contentId) {
            // Load json form api
            bool isErrorFound = false;
            if (contentId < 0) {
                isErrorFound = true;
                OnError(7, "Invalid Content Id");
            }
            else {
                string url = apiBaseUrl + "content/" + contentId;

                HttpRequestController httpRequestController = new HttpRequestController();
                EmptyScript empScript = new GameObject().AddComponent<EmptyScript>();
                
                empScript.StartCoroutine(
                    httpRequestController.HandleWWWRequest(
                        url,
                        (WWW www) => {
                            Logger.DebugLog("VRAd", "www.text " + www.text);

                            if (www.text == null) {
                                isErrorFound = true;
                                OnError(7, "Content Not Found");
                            }
                            else {
                                content = new BellaVan.Content(www.text);
                            }

                            if (OnLoaded != null && !isErrorFound)
                                OnLoaded();

                            // Destroy empScript object
                            Destroy(empScript.gameObject);
                        }, 
                        (WWW www) => {
                            OnError(7, "Content Not Found");

                            // Destroy empScript object
                            Destroy(empScript.gameObject);
                        })
                );
            }
        }

        public string GetVideoUrlFromVideoQuality(BellaVan.VideoQualityType videoQualityType) {
            string strFileName = null;

            // The loop does not stop at a match, so the last media with the requested quality
            // wins. Each stored video path gets "http:" prepended, and null is returned when no
            // media matches.
            foreach (BellaVan.ContentMedia contentMedia in content.medias) {
                if (videoQualityType == BellaVan.VideoQualityType.Quality480P && contentMedia.quality == "480p") {
                    strFileName = "http:" + contentMedia.video;
                }
                else if (videoQualityType == BellaVan.VideoQualityType.Quality720P && contentMedia.quality == "720p") {
                    strFileName = "http:" + contentMedia.video;
                }
                else if (videoQualityType == BellaVan.VideoQualityType.Quality1080P && contentMedia.quality == "1080p") {
                    strFileName = "http:" + contentMedia.video;
                }
                else if (videoQualityType == BellaVan.VideoQualityType.Quality4K && contentMedia.quality == "4k") {
                    strFileName = "http:" + contentMedia.video;
                }
                else if (videoQualityType == BellaVan.VideoQualityType.Quality8K && contentMedia.quality == "8k") {
                    strFileName = "http:" + contentMedia.video;
                }
            }

            return strFileName;
        }

        public BellaVan.RenderingType mediaRenderingType {
            get {
                BellaVan.RenderingType renderingType;

                // Maps the content's type string to a rendering type; an unknown string is logged
                // and falls back to Video360Mono. No string maps to Video180Mono, Image2D or
                // Image360Stereo.
                switch (content.mediaRenderingType) {
                    case "360video":
                        renderingType = BellaVan.RenderingType.Video360Mono;
                        break;
                    case "stereo":
                        renderingType = BellaVan.RenderingType.Video360Stereo;
                        break;
                    case "halfsphere":
                        renderingType = BellaVan.RenderingType.Video180Stereo;
                        break;
                    case "2dvideo":
                        renderingType = BellaVan.RenderingType.Video2D;
                        break;
                    case "360photo":
                        renderingType = BellaVan.RenderingType.Image360Mono;
                        break;
                    case "panorama":
                        renderingType = BellaVan.RenderingType.Image2DPanorama;
                        break;
                    default:
                        Debug.Log("Can't detect mediaRenderingType");
                        renderingType = BellaVan.RenderingType.Video360Mono;
                        break;
                }

                return renderingType;
            }
        }

        public delegate void LoadAction();
        public delegate void ErrorAction(int errorCode, string errorMessage);
    }

    /// <summary>
    /// Fetches the ad for one ad space, holds the parsed AdContent and any VastController, and
    /// sends the impression post once per load.
    /// </summary>
    private class VRAdInternal {
        public event LoadAction OnLoaded;
        public event ErrorAction OnError;

        public BellaVan.AdContent adContent {
            get { return _adContent; }
            set { _adContent = value; }
        }

        private BellaVan.AdContent _adContent;

        /// <summary>
        /// Set only when the ad media has a non-empty URL and null otherwise; PlayAd checks it
        /// before taking a VAST branch.
        /// </summary>
        public BellaVan.VastController vastController;

        public int contentId = 0;
        public int backupAdId = 0;
        public int adSpaceId = 0;

        public bool isAlreadyRequestTrackImpression {
            get {
                return _isAlreadyRequestTrackImpression;
            }
            set {
                _isAlreadyRequestTrackImpression = value;
            }
        }
        private bool _isAlreadyRequestTrackImpression = false;
        
        /// <summary>
        /// POSTs the screen width and height to ad/{id}. On success the body is parsed into
        /// adContent, and OnLoaded fires whether or not a VAST controller was made; a failure or
        /// timeout raises code 7.
        /// </summary>
        public void Load(int adSpaceIdParam) {
            Logger.DebugLog("VRAd", "Loading Ad Space ID " + adSpaceIdParam);
            // Load ad space and get content id
            adSpaceId = adSpaceIdParam;

            // reset _isAlreadyRequestTrackImpression when start loading
            isAlreadyRequestTrackImpression = false;

            // Load json from api
            string url = apiBaseUrl + "ad/" + adSpaceId;

            HttpRequestController httpRequestController = new HttpRequestController();

            WWWForm formData = new WWWForm();
            formData.AddField("playerWidth", Screen.width);
            formData.AddField("playerHeight", Screen.height);

            EmptyScript empScript = new GameObject().AddComponent<EmptyScript>();
            
            empScript.StartCoroutine(
                httpRequestController.HandleWWWRequestPost(
                    url, 
                    formData,
                    (WWW www) => {
                        Logger.DebugLog("VRAd", "Response.text " + www.text);
                        adContent = new BellaVan.AdContent(www.text);

                        // If wrapper tag par not empty, do wrapper request
                        if ((adContent.media.url != null) && (adContent.media.url != "")) {
                            vastController = new BellaVan.VastController(adContent.media.url);
                        }

                        if (OnLoaded != null) {
                            OnLoaded();
                        }

                        // Destroy empScript object
                        Destroy(empScript.gameObject);
                    }, 
                    (WWW www) => {
                        if (OnError != null) {
                            OnError(7, "Content Not Found");
                        }

                        // Destroy empScript object
                        Destroy(empScript.gameObject);
                    }
                )
            );
        }
        
        /// <summary>
        /// Builds a form body with impressionType and, when it is non-empty, source, then posts it
        /// to im/{adSpaceId}. HttpPost uses HttpWebRequest synchronously, so this call waits for
        /// the reply before returning.
        /// </summary>
        public void requestTrackImpression(string impressionType, string source) {
            // avoid running track impression multiple time
            if (isAlreadyRequestTrackImpression) return;
            isAlreadyRequestTrackImpression = true;

            string postData;
            if ((source != null) && (source != "")) {
                postData = "impressionType=" + impressionType + "&source=" + source;
            }
            else {
                postData = "impressionType=" + impressionType;
            }

            // Send the impression to the master server
            HttpRequestController.HttpPost(apiBaseUrl + "im/" + adSpaceId, postData, false);
        }
        public delegate void LoadAction();
        public delegate void ErrorAction(int errorCode, string errorMessage);
    }

    /// <summary>
    /// Offers two request styles: coroutine versions built on WWW with a polling timeout, and
    /// static versions that call HttpWebRequest synchronously.
    /// </summary>
    public class HttpRequestController {
        /// <summary>
        /// Polls isDone every 0.25 s. The timer is checked before it is increased, so the break
        /// comes at 8.25 after 33 waits. On timeout onError receives the unfinished WWW; otherwise
        /// a result with no error goes to onSuccess and any error to onError.
        /// </summary>
        public IEnumerator HandleWWWRequest(string url, Action<WWW> onSuccess, Action<WWW> onError) {
            WWW www = new WWW(url);
            
            // Timer
            float timer = 0f;
            bool isTimeout = false;
            float maxWaitingTime = 8f;
            // The timer adds the 0.25 s that each loop waits.
            while (!www.isDone) {
                Logger.DebugLog("VRAd", "timer: " + timer);
                if (timer > maxWaitingTime) {
                    isTimeout = true;
                    break;
                }

                timer += 0.25f;
                yield return new WaitForSeconds(0.25f);
            }

            if (isTimeout) {
                onError(www);
            } else {
                yield return www;

                // if response contains an error
                if (string.IsNullOrEmpty(www.error)) {
                    // success
                    onSuccess(www);
                }
                else {
                    // error
                    onError(www);
                }
            }
        }

        /// <summary>
        /// Same as HandleWWWRequest with a 0.5 s step, so the timeout fires at 8.5 after 17 waits.
        /// </summary>
        public IEnumerator HandleWWWRequestPost(string url, WWWForm formData, Action<WWW> onSuccess, Action<WWW> onError) {
            WWW www = new WWW(url, formData);

            // Timer
            float timer = 0f;
            bool isTimeout = false;
            float maxWaitingTime = 8f;
            while (!www.isDone) {
                Logger.DebugLog("VRAd", "timer: " + timer);
                if (timer > maxWaitingTime) {
                    isTimeout = true;
                    break;
                }

                timer += 0.5f;
                yield return new WaitForSeconds(0.5f);
            }

            if (isTimeout) {
                onError(www);
            } else {
                yield return www;
                
                // if response contains an error
                if (string.IsNullOrEmpty(www.error)) {
                    // success
                    onSuccess(www);
                }
                else {
                    // error
                    onError(www);
                }
            }
        }

        public static string HttpGet(String url) {
            return HttpGet(url, false);
        }

        /// <summary>
        /// A URL starting with // gets "http:" in front. The body is read to the end and returned;
        /// an error status makes GetResponse throw a WebException.
        /// </summary>
        public static string HttpGet(String url, bool isIncludeBellavanHeader) {     
            if (url.StartsWith("//")) {
                url = "http:" + url;
            }
            
            Logger.DebugLog("VRAd", "HttpGet:url: " + url);
            
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            // The device params header is always sent, whatever isIncludeBellavanHeader says.
            request.Headers["BellaVan-Params"] = getBellavanParamsString();
            string strResult = null;
            using (HttpWebResponse resp = request.GetResponse() as HttpWebResponse) {
                StreamReader sr = new StreamReader(resp.GetResponseStream());
                strResult = sr.ReadToEnd();
            }

            Logger.DebugLog("VRAd", "HttpGet:result: " + strResult);

            return strResult;
        }

        /// <summary>
        /// Sends postData as ASCII form data, setting ContentLength from the encoded bytes before
        /// the body is written. The params header is added only when isIncludeBellavanHeader is
        /// true.
        /// </summary>
        public static string HttpPost(String url, string postData, bool isIncludeBellavanHeader) {
            if (url.StartsWith("//")) {
                url = "http:" + url;
            }

            Logger.DebugLog("VRAd", "HttpGet:url: " + url);
            
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            byte[] byteArray = Encoding.ASCII.GetBytes(postData);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = byteArray.Length;
            if (isIncludeBellavanHeader) request.Headers["BellaVan-Params"] = getBellavanParamsString();

            using (Stream dataStream = request.GetRequestStream()) {
                dataStream.Write(byteArray, 0, byteArray.Length);
            }

            string strResult;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse()) {
                StreamReader sr = new StreamReader(response.GetResponseStream());
                strResult = sr.ReadToEnd();
            }

            return strResult;
        }

        /// <summary>
        /// Device fields for the params header; model and os come from SystemInfo at call time.
        /// </summary>
        private static Dictionary<string, string> getBellavanParamsDict() {
            Dictionary<string, string> bellavandevice = new Dictionary<string, string>(){
                {"device", "android"},
                {"platform", "cardboard"},
                {"ifa", "00000000-0000-0000-0000-000000000000"},
                {"model", SystemInfo.deviceModel},
                {"os", SystemInfo.operatingSystem}
            };

            return bellavandevice;
        }

        /// <summary>
        /// Joins the escaped pairs as key=value separated by &amp; in the dictionary's enumeration
        /// order, for example device=android&amp;platform=cardboard&amp;… .
        /// </summary>
        private static string getBellavanParamsString() {
            string bellavanParamString = "";
            foreach (var bellavanParam in getBellavanParamsDict()) {
                if (bellavanParamString != "") {
                    bellavanParamString += "&";
                }
                bellavanParamString += WWW.EscapeURL(bellavanParam.Key) + "=" + WWW.EscapeURL(bellavanParam.Value);
            }

            return bellavanParamString;
        }

    }
}
