/*
 * Plays content 101 and works the player's controls as a user would: touch buttons, mouse drags on
 * the seek bar and the world, the cardboard toggle, the back button, and gaze dwell on the 3D
 * controls. The head pose is set through Look, LookAt or the VR head rotation. Playing returns
 * only once the seek position has passed zero, so every test starts with the video running;
 * ShownInCardboard does the same for an ad shown in cardboard mode. Mouse sets the pointer and
 * button state and runs one 0.05 s step, so the controls see each sample in an update.
 */
using System.Collections.Generic;
using BellaVan;
using UnityEngine;
using UnityEngine.VR;
using Xunit;

public class ControlsTests : SceneTest
{
    /// <summary>
    /// Only OnUnloaded adds to this list.
    /// </summary>
    readonly List<string> events = new List<string>();

    BellaVanVRPlayerController Playing(bool cardboard)
    {
        VRPlayer player = new VRPlayer();
        player.OnUnloaded += () => events.Add("unloaded");
        player.LoadAndPlay(101, cardboard);
        RunUntil(() => Position > 0);
        return Player;
    }

    static VRAd ShownInCardboard(int adSpaceId)
    {
        VRAd ad = new VRAd(adSpaceId);
        ad.AdStatusChanged += () => { if (ad.IsReady()) ad.Show(true); };
        ad.LoadAd();
        RunUntil(() => ad.IsShowing());
        return ad;
    }

    /// <summary>
    /// Seek position in milliseconds, as the 00:04 progress text at a position of about 4000 shows.
    /// </summary>
    static int Position { get { return Player.movieTexturePlayerCtrl.GetSeekPosition(); } }
    static IMovieTextureEngineState State { get { return Player.movieTexturePlayerCtrl.GetCurrentState(); } }
    /// <summary>
    /// Yaw in degrees, as eulerAngles gives it, from 0 up to 360.
    /// </summary>
    static float Yaw(Component c) { return c.transform.rotation.eulerAngles.y; }

    static void Mouse(float x, float y, bool held)
    {
        Input.mousePosition = new Vector3(x, y, 0);
        Input.mouseButtonHeld = held;
        Run(0.05f);
    }

    [Fact]
    public void TouchButtonsPlayAndPause()
    {
        BellaVanVRPlayerController p = Playing(false);

        // Pause swaps the pause button for both play buttons; either play button resumes playback
        // and hides both.
        p.btnPause.onClick.Invoke();
        Run(0.05f);
        Assert.Equal(IMovieTextureEngineState.PAUSED, State);
        Assert.True(p.btnPlay.gameObject.activeSelf && p.btnPlayBig.gameObject.activeSelf);
        Assert.False(p.btnPause.gameObject.activeSelf);

        p.btnPlayBig.onClick.Invoke();
        Run(0.05f);
        Assert.Equal(IMovieTextureEngineState.PLAYING, State);
        Assert.False(p.btnPlay.gameObject.activeSelf || p.btnPlayBig.gameObject.activeSelf);
        // Pause then play in the same frame, with no Run between, leaves the video playing.
        p.btnPause.onClick.Invoke();
        p.btnPlay.onClick.Invoke();
        Assert.Equal(IMovieTextureEngineState.PLAYING, State);
    }

    [Fact]
    public void SeekBarSeeksOnReleaseWithoutTurningTheWorld()
    {
        BellaVanVRPlayerController p = Playing(false);
        Quaternion world = p.leftWorld.transform.rotation;

        // The bar spans x 160 to 1760, 60 px above the bottom edge.
        Mouse(560, 60, true);
        // While the button is held the drag does not seek: the position stays under 2 s until the
        // release.
        Mouse(960, 62, true);
        Assert.InRange(Position, 0, 2000);
        Mouse(960, 62, false);

        // Releasing at x 960 is (960 - 160) / 1600 = half the bar, so half of the 8 s video, about
        // 4000 ms.
        Assert.InRange(Position, 4000, 4100);
        Run(0.1f);
        Assert.Equal("00:04 | 00:08", p.ProgressText.text);
        // The bar is sized in millimetres; an unknown density (0) is taken as 96 dpi: 508 mm in all.
        Screen.dpi = 0;
        Run(0.05f);
        // The active part is the played fraction of the 508 mm bar: at 4 s of 8 s it is half, plus
        // whatever has played since.
        Assert.InRange(((RectTransform)p.progressBarActive.transform).sizeDelta.x, 508 * 0.5f, 508 * 0.55f);
        // The drag on the bar leaves the world's rotation unchanged.
        Assert.Equal(world.eulerAngles, p.leftWorld.transform.rotation.eulerAngles);

        // A press and release well above the bar with no movement does not seek, so the position
        // only runs on.
        Mouse(560, 500, true);
        Mouse(560, 500, false);
        Assert.InRange(Position, 4000, 4300);
    }

    [Fact]
    public void DraggingTurnsTheWorldAndTheRadarRecenters()
    {
        BellaVanVRPlayerController p = Playing(false);

        // Two samples at the same point start the drag; the 200 px move then turns the world by 15
        // to 25 degrees, and all three worlds turn together.
        Mouse(960, 540, true);
        Mouse(960, 540, true);
        Mouse(1160, 540, true);
        Mouse(1160, 540, false);

        float turned = p.leftWorld.transform.rotation.eulerAngles.y;
        Assert.InRange(turned, 15, 25);
        Assert.Equal(turned, p.rightWorld.transform.rotation.eulerAngles.y, 3);
        Assert.Equal(turned, p.world2D.transform.rotation.eulerAngles.y, 3);

        // Look's second argument is yaw, as the asserts show; the radar turns both the 3D controls
        // and the world to face the 40 degree heading.
        Look(0, 40);
        p.btnRadar.onClick.Invoke();
        Run(0.05f);
        Assert.Equal(40, Yaw(p.playbackControls3DController), 1);
        Assert.Equal(40, p.leftWorld.transform.rotation.eulerAngles.y, 1);
    }

    [Fact]
    public void CardboardButtonSwitchesVRModeAndBackUnloads()
    {
        BellaVanVRPlayerController p = Playing(false);
        bool backClicked = false;
        p.OnBackClicked += () => backClicked = true;
        // Out of cardboard the 3D controls start hidden; the cardboard button swaps the 2D
        // controls for the 3D ones and back again, and back raises OnBackClicked and unloads the
        // player.
        Assert.False(p.playbackControls3DController.gameObject.activeSelf);

        p.btnCardboard.onClick.Invoke();
        Assert.True(p.bellavanVRCam.VRModeEnabled);
        Assert.True(p.playbackControls3DController.gameObject.activeSelf);
        Assert.False(p.playbackControls2D.gameObject.activeSelf);
        Assert.True(p.popupAlertArea3D.activeSelf);
        p.btnCardboard.onClick.Invoke();
        Assert.False(p.bellavanVRCam.VRModeEnabled);
        Assert.True(p.playbackControls2D.gameObject.activeSelf);

        p.btnBack.onClick.Invoke();
        Assert.True(backClicked);
        Assert.Contains("unloaded", events);
        Assert.True(appCamera.activeSelf);
    }

    [Fact]
    public void GazeOpensTheMenuAndEachButtonActsAfterItsDwell()
    {
        BellaVanVRPlayerController p = Playing(true);
        PlaybackControls3DController c = p.playbackControls3DController;

        // Pitch 35 brings up the menu button fully opaque within 0.6 s, and keeping the gaze there
        // opens the button group about 1.1 s later.
        Look(35, 0);
        Run(0.6f);
        Assert.True(c.btnVrMenu.gameObject.activeSelf);
        Assert.Equal(1, c.btnVrMenu.GetComponent<SpriteRenderer>().color.a);
        Assert.False(c.activeButtonsGroup.activeSelf);
        Run(1.1f);
        Assert.True(c.activeButtonsGroup.activeSelf);
        Assert.True(c.PlaybackControlsShowing);

        // Each gazed button acts within a 1.7 s dwell.
        LookAt(c.btnPause.transform.position);
        Run(1.7f);
        Assert.Equal(IMovieTextureEngineState.PAUSED, State);
        // Play now stands where the gaze is, but it waits until the gaze leaves.
        Run(2);
        Assert.Equal(IMovieTextureEngineState.PAUSED, State);

        // A disabled button ignores a 2 s gaze; once enabled, it raises the volume from 5 to 6,
        // switches the bar to sprite 6 and stores the level in player prefs.
        c.btnVolumeUp.disabled = true;
        LookAt(c.btnVolumeUp.transform.position);
        Run(2);
        Assert.Equal(5, p.movieTexturePlayerCtrl.Volume);
        c.btnVolumeUp.disabled = false;
        Run(1.7f);
        Assert.Equal(6, p.movieTexturePlayerCtrl.Volume);
        Assert.Same(c.volumeBarSprites[6], c.volumeBar.GetComponent<SpriteRenderer>().sprite);
        Assert.Equal(6, PlayerPrefs.GetInt("BellaVanVRPlayerVolume"));
        LookAt(c.btnVolumeDown.transform.position);
        Run(1.7f);
        Assert.Equal(5, p.movieTexturePlayerCtrl.Volume);

        // Recenter turns the controls to the camera wrapper's yaw.
        LookAt(c.btnRecenter.transform.position);
        Run(1.7f);
        Assert.Equal(Yaw(p.bellavanVRCam.cameraWrapper.transform), Yaw(c), 1);

        // Close hides the button group and brings back the lower bar.
        LookAt(c.btnClose.transform.position);
        Run(1.7f);
        Assert.False(c.activeButtonsGroup.activeSelf);
        Assert.True(c.lowerBarMenuArea.activeSelf);
    }

    [Fact]
    public void GazeOnTheSeekBarSeeksAfterOneSecond()
    {
        BellaVanVRPlayerController p = Playing(true);
        PlaybackControls3DController c = p.playbackControls3DController;
        Look(35, 0);
        RunUntil(() => c.activeButtonsGroup.activeSelf);

        // Three quarters along the bar, which is centred in front of the controls.
        LookAt(c.seekBarCollider.transform.TransformPoint(new Vector3(0.25f, 0, 0)));
        // At 0.9 s the progress ring's cutoff is between 0.8 and 1 and no seek has happened; by
        // 1.1 s the position is about 6 s, three quarters of the 8 s video.
        Run(0.9f);
        Assert.InRange(Position, 0, 5000);
        Assert.InRange(c.reticleCircularProgress.GetComponent<Renderer>().material.GetFloat("_Cutoff"), 0.8f, 1);
        Run(0.2f);
        Assert.InRange(Position, 5950, 6250);
    }

    [Fact]
    public void HeadPoseFadesBarsAndReticleAndTurnsTheControls()
    {
        BellaVanVRPlayerController p = Playing(true);
        PlaybackControls3DController c = p.playbackControls3DController;
        SpriteRenderer reticle = p.normalCamRetical.GetComponent<SpriteRenderer>();

        // Pitch -30 shows the back button and the reticle fully opaque; a level gaze hides the
        // button and fades the reticle to 0 within 0.6 s.
        Look(-30, 0);
        Run(0.6f);
        Assert.True(c.btnBack.gameObject.activeSelf);
        Assert.Equal(1, c.btnBack.GetComponent<SpriteRenderer>().color.a);
        Assert.Equal(1, reticle.color.a);
        Look(0, 0);
        Run(0.6f);
        Assert.False(c.btnBack.gameObject.activeSelf);
        Assert.Equal(0, reticle.color.a);

        // A 25 degree turn leaves the controls at yaw 0, while a 60 degree turn brings them round
        // to 60.
        Look(0, 25);
        Run(0.6f);
        Assert.Equal(0, Yaw(c), 1);
        Look(0, 60);
        Run(0.6f);
        Assert.Equal(60, Yaw(c), 1);
    }

    [Fact]
    public void InAnAdTheGazeSkipLeadsToTheEndCard()
    {
        VRAd ad = ShownInCardboard(1);
        bool unloaded = false;
        ad.OnUnloaded += () => unloaded = true;
        RunUntil(() => Position > 2500);
        PlaybackControls3DController c = Player.playbackControls3DController;
        // The 3D skip is still hidden at 2.5 s, and during an ad looking down does not show the
        // back button.
        Assert.False(c.btnSkipAd.gameObject.activeSelf);
        Look(-30, 0);
        Run(0.6f);
        Assert.False(c.btnBack.gameObject.activeSelf);
        RunUntil(() => c.btnSkipAd.gameObject.activeSelf);

        // Gazing at skip completes the ad and opens only the 3D end card; Not now on that card
        // unloads the ad.
        LookAt(c.btnSkipAd.transform.position);
        Run(1.7f);
        Assert.True(ad.IsCompleted());
        Assert.True(Player.endCardArea3D.activeSelf);
        Assert.False(Player.endCardArea2D.activeSelf);

        LookAt(Player.btnEndCardNotNow3D.transform.position);
        Run(1.7f);
        Assert.True(unloaded);

        // A 2D ad in cardboard has only the 2D skip button, beside the screen.
        VRAd vast = ShownInCardboard(3);
        RunUntil(() => Player.btnSkipAd2D.gameObject.activeSelf);
        Assert.False(Player.playbackControls3DController.btnSkipAd.gameObject.activeSelf);
        LookAt(Player.btnSkipAd2D.transform.position);
        Run(1.7f);
        Assert.True(vast.IsCompleted());
    }

    [Fact]
    public void ANativeVRDeviceGivesTheHeadPose()
    {
        // With a VR device name set, the player hides the rig, uses its own camera and reports
        // cardboard on, even though false was passed.
        VRSettings.loadedDeviceName = "Oculus";
        BellaVanVRPlayerController p = Playing(false);
        PlaybackControls3DController c = p.playbackControls3DController;
        Assert.False(p.bellavanVRCam.gameObject.activeSelf);
        Assert.True(p.leftCam.gameObject.activeSelf);
        Assert.True(p.CardboardEnabled);

        Look(35, 0);
        Run(0.6f);
        Assert.True(c.btnVrMenu.gameObject.activeSelf);
        LookAt(c.btnVrMenu.transform.position);
        Run(2);
        Assert.True(c.activeButtonsGroup.activeSelf);
        LookAt(c.btnPause.transform.position);
        Run(1.7f);
        Assert.Equal(IMovieTextureEngineState.PAUSED, State);
        // The device rotation drives the controls directly, and Recenter makes the current heading
        // straight ahead at once, with no Run.
        InputTracking.headRotation = Quaternion.Euler(0, 60, 0);
        Run(0.6f);
        Assert.Equal(60, Yaw(c), 1);

        p.Recenter();
        Assert.Equal(0, Yaw(c), 1);
        Assert.Equal(0, InputTracking.GetLocalRotation(VRNode.CenterEye).eulerAngles.y, 1);
    }
}
