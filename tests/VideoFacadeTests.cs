/*
 * Builds the video facade, engine adapter and decoder by hand and checks the facade's states,
 * events, seeking and volume. The decoder uses a 1000 ms clip. The facade's events are recorded in
 * order, and errors include their two codes.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class VideoFacadeTests : SceneTest
{
    readonly List<string> events = new List<string>();

    /// <summary>The video facade over the engine adapter over the decoder, joined as the prefab joins them.</summary>
    MovieTexturePlayerCtrl Video(out EasyMovieTextureMediaPlayerCtrl decoder)
    {
        GameObject node = new GameObject("video");
        // The node stays inactive while its components are added and linked, so their startup code
        // runs only after activation with the references already set.
        node.SetActive(false);
        decoder = node.AddComponent<EasyMovieTextureMediaPlayerCtrl>();
        // A 1000 ms clip keeps durations and percentages round.
        decoder.clipLengthMs = 1000;
        EasyMovieTextureEngine engine = node.AddComponent<EasyMovieTextureEngine>();
        engine.mediaPlayerCtrl = decoder;
        MovieTexturePlayerCtrl player = node.AddComponent<MovieTexturePlayerCtrl>();
        player.easyMovieTextureEngine = engine;
        node.SetActive(true);
        player.OnReady += () => events.Add("ready");
        player.OnVideoFirstFrameReady += () => events.Add("first frame");
        player.OnEnd += () => events.Add("end");
        player.OnVideoError += (code, extra) => events.Add("error " + code + " " + extra);
        // One frame lets the components start before the test drives them.
        Run(0.05f);
        return player;
    }

    [Fact]
    public void PlaysALoadedFileToItsEnd()
    {
        EasyMovieTextureMediaPlayerCtrl decoder;
        MovieTexturePlayerCtrl player = Video(out decoder);

        player.Load("http://" + Host + "/media/101-720.mp4");
        // Load returns at once, and READY arrives later on a frame.
        Assert.Equal(IMovieTextureEngineState.NOT_READY, player.GetCurrentState());
        RunUntil(() => events.Count > 0);
        Assert.Equal(new[] { "ready" }, events);
        Assert.Equal(IMovieTextureEngineState.READY, player.GetCurrentState());
        Assert.Equal(1000, player.GetDuration());

        player.Play();
        Run(0.5f);
        Assert.Equal(new[] { "ready", "first frame" }, events);
        Assert.Equal(IMovieTextureEngineState.PLAYING, player.GetCurrentState());
        // About 0.5 s of playback; the range allows for frame timing.
        Assert.InRange(player.GetSeekPosition(), 300, 500);
        Assert.Equal(1920, player.GetVideoTexture().width);

        player.Pause();
        Run(0.5f);
        Assert.Equal(IMovieTextureEngineState.PAUSED, player.GetCurrentState());
        // While paused the position stays where it stopped.
        Assert.InRange(player.GetSeekPosition(), 300, 500);

        // 25 % of 1000 ms gives 250 ms, set at once.
        player.SeekToPercent(25);
        Assert.Equal(250, player.GetSeekPosition());
        player.Play();
        // The remaining 750 ms fits in one second, so playback reaches END.
        Run(1);
        Assert.Equal(new[] { "ready", "first frame", "end" }, events);
        Assert.Equal(IMovieTextureEngineState.END, player.GetCurrentState());

        player.Stop();
        Assert.Equal(IMovieTextureEngineState.STOPPED, player.GetCurrentState());
        player.Unload();
        // Unloading clears the decoder's file name to an empty string.
        Assert.Equal("", decoder.m_strFileName);
    }

    [Fact]
    public void VolumeIsClampedSentAsAFractionAndKeptForTheNextPlayer()
    {
        EasyMovieTextureMediaPlayerCtrl decoder;
        MovieTexturePlayerCtrl player = Video(out decoder);
        // Volume runs from 0 to 10 and reaches the decoder as a fraction: 5 becomes 0.5.
        Assert.Equal(5, player.Volume);
        Assert.Equal(0.5f, decoder.volume);

        player.Volume = 12;
        Assert.Equal(10, player.Volume);
        Assert.Equal(1f, decoder.volume);
        // At the maximum, VolumeUp stays at 10.
        player.VolumeUp();
        Assert.Equal(10, player.Volume);
        player.VolumeDown();
        player.VolumeDown();
        // Two steps down from 10 give 8, which reaches the decoder as 0.8.
        Assert.Equal(0.8f, decoder.volume, 5);
        player.Volume = -3;
        Assert.Equal(0, player.Volume);
        player.Volume = 3;

        EasyMovieTextureMediaPlayerCtrl nextDecoder;
        MovieTexturePlayerCtrl next = Video(out nextDecoder);
        // The next facade starts at the last volume set, 3, which becomes 0.3.
        Assert.Equal(3, next.Volume);
        Assert.Equal(0.3f, nextDecoder.volume, 5);
    }

    [Fact]
    public void AMissingFileEndsInAnError()
    {
        EasyMovieTextureMediaPlayerCtrl decoder;
        MovieTexturePlayerCtrl player = Video(out decoder);

        player.Load("http://" + Host + "/media/missing.mp4");
        RunUntil(() => events.Count > 0);

        Assert.Equal(new[] { "error MEDIA_ERROR_IO MEDIA_ERROR_UNKNOWN" }, events);
        Assert.Equal(IMovieTextureEngineState.ERROR, player.GetCurrentState());
        // Once in ERROR, Play leaves the state unchanged.
        player.Play();
        Assert.Equal(IMovieTextureEngineState.ERROR, player.GetCurrentState());
    }
}
