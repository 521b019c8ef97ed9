/*
 * Runs a gaze-driven VR playback panel in Unity. VRButton clicks are turned into this component's
 * own C# events, and looking at the seek bar long enough raises a seek. The lower and upper button
 * bars fade in and out over half a second, and the panel turns to follow the head's yaw. Callers
 * set the state properties and call the Fade and Rotate methods, which only record a start time
 * and raise a flag. Update then moves each flagged animation forward every frame and clears its
 * flag after 0.5 seconds. Start has to run before Update, because it subscribes the button
 * handlers and measures the seek bar width that seeking depends on.
 */
using UnityEngine;
using BellaVan;
using System.Collections;
using System.Collections.Generic;

public class PlaybackControls3DController : MonoBehaviour {
    public GameObject lowerBarMenuArea;
    public GameObject upperBarMenuArea;

    public VRButton btnVrMenu;
    public VRButton btnPlay;
    public VRButton btnPause;
    public VRButton btnVolumeDown;
    public VRButton btnVolumeUp;
    public VRButton btnRecenter;
    public VRButton btnClose;


    public VRButton btnBack;
    public VRButton btnRecenterLower;
	public VRButton btnSkipAd;

    public GameObject btnProgressBar;
    public GameObject btnProgressBarActive;
    public GameObject btnProgressBarActiveAd;

    public GameObject volumeBar;
    public GameObject reticleCircularProgress;
    public GameObject reticleCircularProgressOculus;
    public BoxCollider seekBarCollider;

    public GameObject activeButtonsGroup;
    public Sprite[] volumeBarSprites;

    /// <summary>
    /// Set only through Visible, so the flag and the GameObject's active state stay in step.
    /// </summary>
    bool _Visible = false; // dont set directly

    /// <summary>
    /// True while the expanded active-buttons group is open. The VR menu click sets it, and close
    /// and both lower-bar fades clear it. IsVisible counts it as visible.
    /// </summary>
    public bool PlaybackControlsShowing = false;

    public BellaVan.RenderingType renderingType;

    int _Volume = 0;
    public bool CardboardEnabled = false;
    bool _ContentIsVideo = true;
    bool _VideoIsReady = false;

    bool _AdMode = false;
    /// <summary>
    /// Update shows the skip button only in ad mode, only when this is above zero and only when
    /// CurrentVideoPosition is past it. Both values must use the same unit.
    /// </summary>
    int _SkippableAfter = 0;
    float _CurrentVideoPosition = 0;

    // an angle in degree
    float _HeadPoseY = 0;
    public delegate void ClickAction();
    public delegate void SeekAction(float percent);
    public event ClickAction OnVolumeDownClicked;
    public event ClickAction OnVolumeUpClicked;
    public event ClickAction OnPlayClicked;
    public event ClickAction OnPauseClicked;
    public event ClickAction OnRecenterClicked;
    public event ClickAction OnBackClicked;
    public event ClickAction OnSkipClicked;
    public event SeekAction OnSeekClicked;
    #region Seek state
    /// <summary>
    /// Dwell-seek state. isSeekBarStaring marks a gaze on the bar. seekBarStaringXPos is the local
    /// x where the current dwell started. seekClicked stays set after a seek fires, so nothing
    /// repeats until the gaze leaves the collider.
    /// </summary>
    bool isSeekBarStaring = false;
    float seekBarStaringXPos = 0;
    float seekBarStaringStartTime = 0;
    /// <summary>
    /// Measured once in Start from the active progress bar's renderer bounds. Update uses it for
    /// both the dwell tolerance and the percent mapping.
    /// </summary>
    float seekBarWidth = 0;
    bool seekClicked = false;
    #endregion

    #region Fading lower part state
    /// <summary>
    /// Each fade pairs a flag with a start time. Update reads both every frame until 0.5 seconds
    /// have passed.
    /// </summary>
    bool fadingInLowerBarArea = false;
    float fadingInLowerBarAreaStartTime;
    bool fadingOutLowerBarArea = false;
    float fadingOutLowerBarAreaStartTime;
    #endregion

    #region Fading upper part state
    bool fadingInUpperBarArea = false;
    float fadingInUpperBarAreaStartTime;
    bool fadingOutUpperBarArea = false;
    float fadingOutUpperBarAreaStartTime;
    #endregion

    #region Rotation state
    /// <summary>
    /// Set by RotateControlsToAngle and cleared by Update once the 0.5 second turn has finished.
    /// </summary>
    bool rotating = false;
    float startAngle;
    float targetAngle;
    float rotationStartTime;
    #endregion

    public bool Visible {
        get {
            return _Visible;
        }
        set {
            _Visible = value;
            gameObject.SetActive (value);
        }
    }
    
    /// <summary>
    /// Write-only. Shows exactly one of the play and pause buttons: pause while playing, play
    /// otherwise.
    /// </summary>
    public bool Playing {
        set {
            btnPlay.gameObject.SetActive (! value);
            btnPause.gameObject.SetActive (value);
        }
    }
    
    /// <summary>
    /// Takes a percentage and sets the shader cutoff from 0 to 1, so 25 gives 0.25. Both the normal
    /// bar and the ad bar are updated, so switching AdMode keeps the shown position.
    /// </summary>
    public float Progress {
        set {
            Renderer rend;
            rend = btnProgressBarActive.GetComponent<Renderer>();
            rend.material.SetFloat("_Cutoff", value / 100f);
            rend = btnProgressBarActiveAd.GetComponent<Renderer>();
            rend.material.SetFloat("_Cutoff", value / 100f);
        }
    }
    
    /// <summary>
    /// Clamps the value to 0..10 and uses it as an index into volumeBarSprites, so that array needs
    /// at least 11 entries. For example, 14 is stored as 10 and shows the eleventh sprite.
    /// </summary>
    public int Volume {
        get {
            return _Volume;
        }
        set {
            _Volume = Mathf.Clamp (value, 0, 10);
            volumeBar.GetComponent<SpriteRenderer>().sprite = volumeBarSprites[_Volume];
        
        }
    }

    /// <summary>
    /// Whatever the value, the setter closes the VR menu and hides the VR menu, back and lower
    /// recenter buttons. The next FadeInLowerBarArea reads this flag to pick which lower button to
    /// show.
    /// </summary>
    public bool ContentIsVideo {
        get {
            return _ContentIsVideo;
        }
        set {
            _ContentIsVideo = value;
            CloseVrMenu();
            btnVrMenu.gameObject.SetActive(false);
            btnBack.gameObject.SetActive(false);
            btnRecenterLower.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Play and pause stay disabled until the video is ready.
    /// </summary>
    public bool VideoIsReady {
        get {
            return _VideoIsReady;
        }
        set {
            _VideoIsReady = value;
            btnPlay.disabled = !value;
            btnPause.disabled = !value;
        }
    }
    
    /// <summary>
    /// Swaps in the ad progress bar and hides back while in ad mode. Skip is always hidden here,
    /// and Update shows it again once the skip conditions hold. The upper-bar fades do nothing
    /// while this is set.
    /// </summary>
    public bool AdMode {
        get {
            return _AdMode;
        }
        set {
            _AdMode = value;
            btnProgressBarActive.gameObject.SetActive(!value);
            btnProgressBarActiveAd.gameObject.SetActive(value);
            btnBack.gameObject.SetActive(!value);
            btnSkipAd.gameObject.SetActive(false);
        }
    }
    
    public int SkippableAfter {
        get {
            return _SkippableAfter;
        }
        set {
            _SkippableAfter = value;
        }
    }
    
    public float CurrentVideoPosition {
        get {
            return _CurrentVideoPosition;
        }
        set {
            _CurrentVideoPosition = value;
        }
    }

    public float HeadPoseY {
        get {
            return _HeadPoseY;
        }
        set {
            _HeadPoseY = value;
        }
    }




    // Use this for initialization
    void Start () {
        // Starts with every lower and upper button hidden, so the first fade-in call passes its
        // "already shown" guard.
        Visible = true;
        btnVrMenu.gameObject.SetActive(false);
        btnBack.gameObject.SetActive(false);
        btnRecenterLower.gameObject.SetActive(false);
        btnPlay.gameObject.SetActive(true);
        btnPause.gameObject.SetActive(false);
        activeButtonsGroup.SetActive(false);
        
        btnVrMenu.OnClicked += OnBtnVrMenuClicked;
        btnPlay.OnClicked += OnBtnPlayClicked;
        btnPause.OnClicked += OnBtnPauseClicked;
        btnClose.OnClicked += OnBtnCloseClicked;
        btnVolumeDown.OnClicked += OnBtnVolumeDownClicked;
        btnVolumeUp.OnClicked += OnBtnVolumeUpClicked;
        btnRecenter.OnClicked += OnBtnRecenterClicked;
        btnBack.OnClicked += OnBtnBackClicked;
        // Both recenter buttons share one handler.
        btnRecenterLower.OnClicked += OnBtnRecenterClicked;
		btnSkipAd.OnClicked += OnBtnSkipClicked;

        seekBarWidth = btnProgressBarActive.GetComponent<Renderer>().bounds.size.x;
    }

    // Update is called once per frame
    void Update () {
        // Checked every frame. For example, with SkippableAfter 5 and position 6, skip shows in ad
        // mode outside 2D rendering. With SkippableAfter 0 it never shows.
        btnSkipAd.gameObject.SetActive(!renderingType.IsIn2DMode() && AdMode && SkippableAfter > 0 && CurrentVideoPosition > SkippableAfter);

        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
        RaycastHit hitInfo;

        // The ray starts at the main camera and follows its forward direction, so the gaze
        // direction is what picks the seek point.
        if (seekBarCollider.Raycast(ray, out hitInfo, 10000)) {
            // After a seek has fired, gazing on the bar does nothing until the ray misses the
            // collider.
            if (!seekClicked) {
                Vector3 localPoint = transform.InverseTransformPoint(hitInfo.point);
                // if this is the first time seek bar is stared at, set start seek time and x pos
                // if user look at different point of the seek bar that is outside of the tolerance range,
                // restart the counting
                if (isSeekBarStaring) {
                   // The tolerance is one twentieth of the bar width. With a width of 2, moving
                   // the gaze more than 0.1 along local x restarts the dwell and empties the
                   // reticle.
                   if (Mathf.Abs(localPoint.x - seekBarStaringXPos) > seekBarWidth/20)
                    {
                        seekBarStaringStartTime = Time.time;
                        seekBarStaringXPos = localPoint.x;
                        // reset reticle progress
                        reticleCircularProgress.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
                        reticleCircularProgressOculus.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
                    }
                    // The reticle cutoff grows with the seconds spent staring. It reaches 1 at the
                    // same moment the one-second threshold below fires the seek.
                    float currentStaringTime = Time.time - seekBarStaringStartTime;
                    reticleCircularProgress.GetComponent<Renderer>().material.SetFloat("_Cutoff", currentStaringTime);
                    reticleCircularProgressOculus.GetComponent<Renderer>().material.SetFloat("_Cutoff", currentStaringTime);
                                        
                    if (currentStaringTime >= 1)
                    {
                        if (OnSeekClicked != null)
                        {
                            // Maps local x from the range -width/2..width/2 onto 0..100. With a
                            // width of 2 and x of 0.5: (0.5 + 1) * 100 / 2 = 75.
                            OnSeekClicked((localPoint.x + seekBarWidth / 2) * 100 / seekBarWidth);
                        }
                        // this flag is removed when the user does not look at seek bar
                        seekClicked = true;
                    }
                } else { 
                    // On the first frame the gaze lands on the bar, the dwell timer and position
                    // start; the seek test only begins on the next frame.
                    seekBarStaringStartTime = Time.time;
                    seekBarStaringXPos = localPoint.x;
                    isSeekBarStaring = true;
                    // reset reticle progress
                    reticleCircularProgress.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
                    reticleCircularProgressOculus.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
                }
            }
        } else {
            // When the gaze misses the bar, the seek latch and the dwell are cleared and both
            // reticles are emptied.
            seekClicked = false;
            isSeekBarStaring = false;
            reticleCircularProgress.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
            reticleCircularProgressOculus.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
        }


        #region Update rotation
        if (rotating) {
            float elapsedTime = Time.time - rotationStartTime;
            // The target is worked out again every frame from HeadPoseY. This replaces the one set
            // by RotateControlsToAngle, so the panel follows the head while it turns.
            targetAngle = startAngle + AngleHelpers.AngleDiff(HeadPoseY, startAngle);
                // Multiplying elapsed time by 2 turns the 0.5 second duration into a 0..1 input
                // for the easing.
                transform.rotation = Quaternion.Euler (0, Mathf.Lerp (startAngle, targetAngle, AnimationUtils.EaseInEaseOut (elapsedTime * 2)), 0);
                if (elapsedTime >= 0.5) {
                        rotating = false;
                }
        }
        #endregion

        #region Update lowe part fading
        if (fadingInLowerBarArea) {
            float elapsedTime = Time.time - fadingInLowerBarAreaStartTime;

            GameObject fadingGameObject = null;
            // The same ContentIsVideo choice as in FadeInLowerBarArea picks which sprite to fade.
            if (ContentIsVideo) { // we show vrmenu button
                fadingGameObject = btnVrMenu.gameObject;
            } else { // we show recenter button
                fadingGameObject = btnRecenterLower.gameObject;
            }
            SpriteRenderer rend = fadingGameObject.GetComponent<Renderer>() as SpriteRenderer;
            rend.color = new Color (1, 1, 1, Mathf.Lerp (0, 1, AnimationUtils.EaseInEaseOut (elapsedTime * 2)));
            if (elapsedTime >= 0.5) {
                fadingInLowerBarArea = false;
            }


        }

        if (fadingOutLowerBarArea) {
            float elapsedTime =  Time.time - fadingOutLowerBarAreaStartTime;
            GameObject fadingGameObject = null;
            if (ContentIsVideo) { // we show vrmenu button
                fadingGameObject = btnVrMenu.gameObject;
            } else { // we show recenter button
                fadingGameObject = btnRecenterLower.gameObject;
            }
            SpriteRenderer rend = fadingGameObject.GetComponent<Renderer>() as SpriteRenderer;
            rend.color = new Color (1, 1, 1, Mathf.Lerp (1, 0, AnimationUtils.EaseInEaseOut (elapsedTime * 2)));
            if (elapsedTime >= 0.5) {
                fadingOutLowerBarArea = false;
                // Deactivating the button at the end makes IsLowerAreaShown false, so a later
                // fade-in is allowed.
                fadingGameObject.gameObject.SetActive(false);
            }


        }
        #endregion

        #region Update upper part fading
        if (fadingInUpperBarArea) {
            float elapsedTime = Time.time - fadingInUpperBarAreaStartTime;
            // The upper bar is only the back button, faded the same way as the lower bar.
            SpriteRenderer rend = btnBack.GetComponent<Renderer>() as SpriteRenderer;
            rend.color = new Color (1, 1, 1, Mathf.Lerp (0, 1, AnimationUtils.EaseInEaseOut (elapsedTime * 2)));
            if (elapsedTime >= 0.5) {
                fadingInUpperBarArea = false;
            }
        }
        
        if (fadingOutUpperBarArea) {
            float elapsedTime = Time.time - fadingOutUpperBarAreaStartTime;
            SpriteRenderer rend = btnBack.GetComponent<Renderer>() as SpriteRenderer;
            rend.color = new Color (1, 1, 1, Mathf.Lerp (1, 0, AnimationUtils.EaseInEaseOut (elapsedTime * 2)));
            if (elapsedTime >= 0.5) {
                fadingOutUpperBarArea = false;
                // Deactivating it here makes IsUpperAreaShown false again.
                btnBack.gameObject.SetActive(false);
            }
        }
        #endregion
    }
    
    /// <summary>
    /// Swaps the collapsed lower bar for the full button group.
    /// </summary>
    void OnBtnVrMenuClicked () {
        lowerBarMenuArea.gameObject.SetActive (false);
        activeButtonsGroup.SetActive (true);
        PlaybackControlsShowing = true;
    }

    /// <summary>
    /// Raises the event and then calls ForceStateClicked on the opposite button.
    /// </summary>
    void OnBtnPlayClicked () {
        if (OnPlayClicked != null) OnPlayClicked ();
        btnPause.ForceStateClicked();
    }
    
    void OnBtnPauseClicked () {
        if (OnPauseClicked != null) OnPauseClicked ();
        btnPlay.ForceStateClicked();
    }
    
    void OnBtnCloseClicked () {
        lowerBarMenuArea.gameObject.SetActive (true);
        activeButtonsGroup.SetActive (false);
        PlaybackControlsShowing = false;
    }
    
    /// <summary>
    /// Unlike play and pause, the volume buttons reset their own state after raising the event.
    /// </summary>
    void OnBtnVolumeDownClicked () {
        if (OnVolumeDownClicked != null) OnVolumeDownClicked ();
        btnVolumeDown.ResetState();
    }
    
    void OnBtnVolumeUpClicked () {
        if (OnVolumeUpClicked != null) OnVolumeUpClicked ();
        btnVolumeUp.ResetState();
    }

    void OnBtnRecenterClicked () {
        if (OnRecenterClicked != null) OnRecenterClicked ();

        // The follow-up calls run in a coroutine, one frame apart, after the event handlers have
        // run.
        StartCoroutine (TemporarilyDisablePlayPauseButton());
    }

    void OnBtnSkipClicked () {
        if (OnSkipClicked != null) OnSkipClicked ();
    }

    void OnBtnBackClicked () {
        if (OnBackClicked != null) OnBackClicked ();
    }

    /// <summary>
    /// Waits one frame before each ForceStateClicked call: first play, then pause.
    /// </summary>
    private IEnumerator TemporarilyDisablePlayPauseButton()
    {
        yield return null;
        btnPlay.ForceStateClicked();
        yield return null;
        btnPause.ForceStateClicked();
    }
    /// <summary>
    /// True if any part of the panel is up: the lower button, the back button or the expanded
    /// group.
    /// </summary>
    public bool IsVisible () {
        return IsLowerAreaShown () || IsUpperAreaShown() || PlaybackControlsShowing;
    }

    


    /// <summary>
    /// The lower area counts as shown once the chosen button is active, including while it is still
    /// fading in or out.
    /// </summary>
    public bool IsLowerAreaShown () {
        return btnVrMenu.gameObject.activeSelf || btnRecenterLower.gameObject.activeSelf;
    }

    /// <summary>
    /// Does nothing if a fade-in is running or the lower button is already active. A running
    /// fade-out also blocks it, because the button stays active until that fade ends. The panel
    /// collapses back to the lower bar, and the chosen button starts fully transparent.
    /// </summary>
    public void FadeInLowerBarArea () {
        if (fadingInLowerBarArea) return;

        if (IsLowerAreaShown ()) return;

        lowerBarMenuArea.gameObject.SetActive (true);
        activeButtonsGroup.SetActive (false);
        PlaybackControlsShowing = false;

        GameObject fadingGameObject = null;
        if (ContentIsVideo) { // we show vrmenu button
            fadingGameObject = btnVrMenu.gameObject;
        } else { // we show recenter button
            fadingGameObject = btnRecenterLower.gameObject;
        }
        SpriteRenderer rend = fadingGameObject.GetComponent<Renderer>() as SpriteRenderer;
        rend.color = new Color (1, 1, 1, 0);
        fadingGameObject.gameObject.SetActive(true);
        

        fadingInLowerBarAreaStartTime = Time.time;
        fadingInLowerBarArea = true;
    }

    /// <summary>
    /// Does nothing if a fade-out is running or nothing is shown. The alpha starts opaque, and
    /// Update deactivates the button when the fade ends.
    /// </summary>
    public void FadeOutLowerBarArea () {
        if (fadingOutLowerBarArea) return;

        if (!IsLowerAreaShown ()) return;

        lowerBarMenuArea.gameObject.SetActive (true);
        activeButtonsGroup.SetActive (false);
        PlaybackControlsShowing = false;

        GameObject fadingGameObject = null;
        if (ContentIsVideo) { // we show vrmenu button
            fadingGameObject = btnVrMenu.gameObject;
        } else { // we show recenter button
            fadingGameObject = btnRecenterLower.gameObject;
        }
        SpriteRenderer rend = fadingGameObject.GetComponent<Renderer>() as SpriteRenderer;
        rend.color = new Color (1, 1, 1, 1);
        fadingOutLowerBarAreaStartTime = Time.time;
        fadingOutLowerBarArea = true;
    }

    public bool IsUpperAreaShown () {
        return btnBack.gameObject.activeSelf;
    }

    /// <summary>
    /// Skipped when a fade-in is running, the back button is already shown or ad mode is on.
    /// </summary>
    public void FadeInUpperBarArea () {
        if (fadingInUpperBarArea) return;

        if (IsUpperAreaShown ()) return;

        if (AdMode) return;
        SpriteRenderer rend = btnBack.GetComponent<Renderer>() as SpriteRenderer;
        rend.color = new Color (1, 1, 1, 0);
        btnBack.gameObject.SetActive(true);
        

        fadingInUpperBarAreaStartTime = Time.time;
        fadingInUpperBarArea = true;
    }

    /// <summary>
    /// Has the same guards as the fade-in. Update deactivates the back button when the fade ends.
    /// </summary>
    public void FadeOutUpperBarArea () {
        if (fadingOutUpperBarArea) return;

        if (!IsUpperAreaShown ()) return;

        if (AdMode) return;

        SpriteRenderer rend = btnBack.GetComponent<Renderer>() as SpriteRenderer;
        rend.color = new Color (1, 1, 1, 1);
        fadingOutUpperBarAreaStartTime = Time.time;
        fadingOutUpperBarArea = true;
    }

    /// <summary>
    /// Ignored while a turn is already running. The start is the current yaw, and the target is the
    /// start plus AngleHelpers.AngleDiff(newAngle, startAngle).
    /// </summary>
    public void RotateControlsToAngle (float newAngle) {
        if (rotating) return;

        startAngle = transform.rotation.eulerAngles.y;
        rotationStartTime = Time.time;
        targetAngle = startAngle + AngleHelpers.AngleDiff (newAngle, startAngle);
        rotating = true;
    }

    /// <summary>
    /// Stops both lower-bar fades, resets the VR menu sprite to fully opaque, then closes the
    /// expanded group in the same way as the close button.
    /// </summary>
    public void CloseVrMenu () {
        fadingOutLowerBarArea = false;
        fadingInLowerBarArea = false;
        SpriteRenderer rend = btnVrMenu.GetComponent<Renderer>() as SpriteRenderer;
        rend.color = new Color (1, 1, 1, 1);
        OnBtnCloseClicked ();
    }
    
    /// <summary>
    /// VR mode means native VR or the CardboardEnabled flag.
    /// </summary>
    bool isInVRMode()
    {
        return VRUtils.isNativeVR() || CardboardEnabled;
    }
}
