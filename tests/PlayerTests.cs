/*
 * Drives the full VRPlayer through a scene and records each of its events in order in one list.
 * The tests check that the app camera and canvas hide while content plays and return on unload.
 * They also check which media file and rendering world each content type gets. A playback error
 * unloads the player, and a bad content id shows an alert whose close button unloads it.
 */
using System.Collections.Generic;
using BellaVan;
using UnityEngine;
using Xunit;

public class PlayerTests : SceneTest
{
    readonly List<string> events = new List<string>();

    /// <summary>
    /// Handlers are attached before LoadAndPlay so that early events are not missed.
    /// </summary>
    VRPlayer Play(int contentId)
    {
        VRPlayer player = new VRPlayer();
        player.OnVideoReady += () => events.Add("ready");
        player.OnVideoEnd += () => events.Add("end");
        player.OnUnloaded += () => events.Add("unloaded");
        player.LoadAndPlay(contentId, false);
        return player;
    }

    /// <summary>
    /// This is the file name that the decoder under the shown player was given.
    /// </summary>
    static string LoadedFile { get { return Player.movieTexturePlayerCtrl.easyMovieTextureEngine.mediaPlayerCtrl.m_strFileName; } }

    [Fact]
    public void ContentPlaysToItsEndWhileTheAppSceneIsHidden()
    {
        VRPlayer player = Play(101);
        Assert.False(appCamera.activeSelf);
        Assert.False(appCanvas.activeSelf);

        RunUntil(() => events.Contains("end"));
        // The extra time lets anything queued after the end arrive, which the next assert rules
        // out.
        Run(0.1f);

        Assert.Equal(new[] { "ready", "end" }, events);
        Assert.Equal("http://" + Host + "/media/101-720.mp4", LoadedFile);
        Assert.Equal(RenderingType.Video360Mono, Player.renderingType);
        // The text shows elapsed and total time as mm:ss, and both are 8 s at the end.
        Assert.Equal("00:08 | 00:08", Player.ProgressText.text);
        Assert.True(Player.leftWorld.activeSelf);
        Assert.False(appCamera.activeSelf);

        player.Unload();
        Assert.Equal(new[] { "ready", "end", "unloaded" }, events);
        Assert.True(appCamera.activeSelf);
        Assert.True(appCanvas.activeSelf);
        // Unloading destroys the player controller itself, not only the shown objects.
        Assert.Empty(Object.FindObjectsOfType(typeof(BellaVanVRPlayerController)));
    }

    [Fact]
    public void EachRenderingTypeGetsItsWorld()
    {
        VRPlayer player = Play(103);
        RunUntil(() => events.Contains("ready"));
        // Halfsphere content has only a 480p media.
        Assert.EndsWith("/media/103-480.mp4", LoadedFile);
        Assert.Equal(RenderingType.Video180Stereo, Player.renderingType);
        Run(0.2f);
        // The clip value of 0.5 limits the left world to the left half of the frame.
        Assert.Equal(0.5f, Player.leftWorld.GetComponent<Renderer>().material.GetFloat("_clipUVMaxX"));

        player.Unload();
        player = Play(102);
        // The events list persists across reloads, so the second ready makes two.
        RunUntil(() => events.FindAll(e => e == "ready").Count == 2);
        Assert.Equal(RenderingType.Video2D, Player.renderingType);
        // Outside cardboard mode a 2D video shows on the 2D canvas, not on the plane.
        Assert.True(Player.playerCanvas2D.activeSelf);
        Assert.False(Player.plane2D.activeSelf);
        Assert.False(Player.leftWorld.activeSelf);

        player.Unload();
        player = Play(105);
        RunUntil(() => events.FindAll(e => e == "ready").Count == 3);
        Assert.Equal(RenderingType.Video360Stereo, Player.renderingType);
        Run(0.2f);
        // Each eye gets its half of the side-by-side frame.
        Assert.True(Player.rightWorld.activeSelf);
        Assert.Equal(0.5f, Player.rightWorld.GetComponent<Renderer>().material.GetFloat("_offsetX"));

        player.Unload();
        Play(104);
        // This waits on the rendering type rather than an event.
        RunUntil(() => Player.renderingType == RenderingType.Image360Mono);
        Assert.False(Player.playbackControls3DController.ContentIsVideo);
        Assert.False(Player.playbackControls2D.gameObject.activeSelf);
    }

    [Fact]
    public void APlaybackErrorUnloadsThePlayer()
    {
        Play(106);
        RunUntil(() => events.Contains("unloaded"));
        Run(0.1f);

        // The error comes before any ready, so unloaded is the only event.
        Assert.Equal(new[] { "unloaded" }, events);
        Assert.True(appCamera.activeSelf);
        Assert.Empty(Object.FindObjectsOfType(typeof(BellaVanVRPlayerController)));
    }

    [Theory]
    [InlineData(-1, "Invalid Content Id")]
    [InlineData(999, "Content Not Found")]
    public void ABadContentIdShowsAnAlertThatUnloadsWhenClosed(int contentId, string message)
    {
        Play(contentId);
        RunUntil(() => Player.dialog2D.activeSelf);
        Run(0.1f);

        Assert.Equal(message, Player.dialog2DText.GetComponent<UnityEngine.UI.Text>().text);
        // The message shows in both the 2D and the 3D dialog.
        Assert.Equal(message, Player.dialog3DText.GetComponent<TextMesh>().text);
        Assert.True(Player.IsAlertVisible());
        Assert.False(appCamera.activeSelf);

        Player.btnCloseDialog2D.onClick.Invoke();
        // Closing restores the app camera and fires unloaded at once. The controller is gone only
        // after a frame has run.
        Assert.True(appCamera.activeSelf);
        Assert.Contains("unloaded", events);
        Run(0.1f);
        Assert.Empty(Object.FindObjectsOfType(typeof(BellaVanVRPlayerController)));
    }
}
