/*
 * Runs ads through their whole life against the test server and checks the states they report, the
 * impression each ad space posts, the skip overlay and end card, the return to the app camera, and
 * how VAST documents are resolved. Load wires each ad so that its status handler records every
 * state, shows the ad as soon as it is ready and notes when it starts showing. The tests then
 * advance the scene with Run or RunUntil and inspect the player the ad opened. The fields are per
 * test, since xUnit builds a new instance for each test.
 */
using System.Collections.Generic;
using System.Linq;
using BellaVan;
using UnityEngine;
using Xunit;

public class AdTests : SceneTest
{
    /// <summary>
    /// Every adState the status handler sees, in order; tests compare the whole list, so a repeated
    /// or missing state fails them.
    /// </summary>
    readonly List<AdState> states = new List<AdState>();
    /// <summary>
    /// Time.time when the ad was last seen showing; the five-second failure test measures from it.
    /// </summary>
    float shownAt;
    /// <summary>
    /// Counts OnUnloaded calls; the end-card tests only check that it has become non-zero.
    /// </summary>
    int unloads;

    /// <summary>
    /// Handlers are attached before LoadAd so the Loading state is not missed, and Show is called
    /// from inside the handler the moment the ad reports ready.
    /// </summary>
    VRAd Load(int adSpaceId, bool cardboard = false)
    {
        VRAd ad = new VRAd(adSpaceId);
        ad.AdStatusChanged += () =>
        {
            states.Add(ad.adState);
            if (ad.IsReady()) ad.Show(cardboard);
            if (ad.IsShowing()) shownAt = Time.time;
        };
        ad.OnUnloaded += () => unloads++;
        ad.LoadAd();
        return ad;
    }

    /// <summary>
    /// Body of the latest request to the ad space's impression path; Last throws when none was
    /// made, which fails the test.
    /// </summary>
    string Impression(int adSpaceId)
    {
        return Server.Requests.Last(r => r.Path == "api/v2/im/" + adSpaceId).Body;
    }

    /// <summary>
    /// The exact sequence a played ad must report, with nothing between or repeated.
    /// </summary>
    static readonly AdState[] Played = { AdState.Loading, AdState.Ready, AdState.Showing, AdState.Completed };

    /// <summary>
    /// Each row pairs an ad space id with the exact form body its impression post must carry; 4 and
    /// 8 both expect BackupAd, and 5 and 6 both expect Passback.
    /// </summary>
    [Theory]
    [InlineData(1, "impressionType=Direct")]
    [InlineData(2, "impressionType=Bellavan&source=network-a")]
    [InlineData(3, "impressionType=Bellavan&source=vast-b")]
    [InlineData(4, "impressionType=BackupAd")]
    [InlineData(5, "impressionType=Passback")]
    [InlineData(6, "impressionType=Passback")]
    [InlineData(8, "impressionType=BackupAd")]
    public void EachAdTypePlaysToCompletedAndPostsItsImpression(int adSpaceId, string impression)
    {
        Load(adSpaceId);
        RunUntil(() => states.Contains(AdState.Completed));

        Assert.Equal(Played, states);
        // Exactly one impression per play: a second post for the same space fails here.
        Assert.Equal(1, Hits("api/v2/im/" + adSpaceId));
        Assert.Equal(impression, Impression(adSpaceId));
    }

    [Fact]
    public void SkipOverlayShowsPastSkipTimeAndTheEndCardCtaNotifiesThenUnloads()
    {
        Load(1);
        RunUntil(() => states.Contains(AdState.Showing));
        BellaVanVRPlayerController player = Player;
        // Seek positions are in milliseconds, so the overlay must still be hidden at 2.8 s and
        // shown by one frame past 3.1 s.
        RunUntil(() => player.movieTexturePlayerCtrl.GetSeekPosition() > 2800);
        Assert.False(player.btnSkipAdOverlay.gameObject.activeSelf);
        RunUntil(() => player.movieTexturePlayerCtrl.GetSeekPosition() > 3100);
        Run(0.05f);
        Assert.True(player.btnSkipAdOverlay.gameObject.activeSelf);

        // Skipping completes the ad at once, so states reaches Completed with no extra state, and
        // the end card opens with its CTA label.
        player.btnSkipAdOverlay.onClick.Invoke();
        Assert.Equal(Played, states);
        Assert.True(player.endCardArea2D.activeSelf);
        Assert.Equal("Shop now", player.btnEndCardCTAText.text);
        // The banner texture appears only after a further step, once its request is done.
        Run(0.05f);
        Assert.Equal(600, player.endCardBannerImage2D.texture.width);
        Assert.False(player.btnSkipAdOverlay.gameObject.activeSelf);

        // The CTA sends one local notification carrying the end card's message and link and hides
        // the end card; the unload comes later, not by 1.4 s but by 1.6 s.
        player.btnEndCardCTA.onClick.Invoke();
        LocalNotification.Notification sent = Assert.Single(LocalNotification.Sent);
        Assert.Equal("Visit the shop", sent.message);
        Assert.Equal("http://" + Host + "/shop", sent.action);
        Assert.False(player.endCardArea2D.activeSelf);
        Run(1.4f);
        Assert.Equal(0, unloads);
        Run(0.2f);
        Assert.True(unloads > 0);
        Assert.True(appCamera.activeSelf);
    }

    [Fact]
    public void NotNowOnTheBackupAdsEndCardUnloadsAtOnce()
    {
        // This ad ends on its end card by itself; Not now unloads within the same call, with no
        // Run, and sends no notification.
        Load(4);
        RunUntil(() => states.Contains(AdState.Completed));
        Assert.True(Player.endCardArea2D.activeSelf);

        Player.btnEndCardNotNow.onClick.Invoke();

        Assert.True(unloads > 0);
        Assert.Empty(LocalNotification.Sent);
        Assert.True(appCamera.activeSelf);
    }

    [Fact]
    public void AnUnknownAdSpaceFails()
    {
        // An unknown space fails straight from Loading, so Show is never called.
        Load(99);
        RunUntil(() => states.Contains(AdState.Failed));

        Assert.Equal(new[] { AdState.Loading, AdState.Failed }, states);
    }

    [Fact]
    public void AnAdWithNothingToPlayFailsAfterFiveSeconds()
    {
        // This ad reaches Showing but fails five seconds later, within a 0.2 s allowance, and the
        // app camera comes back.
        Load(7);
        RunUntil(() => states.Contains(AdState.Failed));

        Assert.Equal(new[] { AdState.Loading, AdState.Ready, AdState.Showing, AdState.Failed }, states);
        Assert.InRange(Time.time - shownAt, 5, 5.2f);
        Assert.True(appCamera.activeSelf);
    }

    [Fact]
    public void AnAdShowsOverTheContentAndHandsItBack()
    {
        // Content 101 is played after ad space 2, as the impression hit shows; Player is read
        // first for the content and again once the content player is hidden.
        List<string> events = new List<string>();
        VRPlayer player = new VRPlayer();
        player.OnVideoEnd += () => events.Add("end");
        player.LoadAndPlay(101, 2, false);
        BellaVanVRPlayerController content = Player;

        RunUntil(() => !content.gameObject.activeSelf);
        BellaVanVRPlayerController ad = Player;
        Assert.True(ad.AdMode);
        Assert.False(content.AdMode);
        Assert.False(appCamera.activeSelf);

        RunUntil(() => content.gameObject.activeSelf);
        Run(0.1f);
        // Uses == rather than Assert.Null because a destroyed engine object only compares equal to
        // null through the engine's overloaded operator.
        Assert.True(ad == null);
        Assert.Equal(1, Hits("api/v2/im/2"));
        // The content's end leaves the app camera off; only Unload turns it back on.
        RunUntil(() => events.Contains("end"));
        Assert.False(appCamera.activeSelf);
        player.Unload();
        Assert.True(appCamera.activeSelf);
    }

    [Fact]
    public void VastFollowsTheWrapperAndPicksTheMediaFileByScreenSize()
    {
        string url = "http://" + Host + "/vast/wrapper.xml", media = "http://" + Host + "/media/ad-";

        VastController vast = new VastController(url);

        // The larger side is 1920: 2560 is held until 1280 fits; 1920 does not fit.
        Assert.Equal(media + "1280.mp4", vast.videoUrl);
        Assert.Equal(new[] { "http://" + Host + "/track/impression" }, vast.impressionTrackingUrlList);
        Assert.Equal(new[] { "http://" + Host + "/track/midpoint" }, vast.midpointTrackingUrlList);
        Assert.Equal(new[] { "http://" + Host + "/track/error" }, vast.errorTrackingUrlList);
        Screen.width = 1080;
        Screen.height = 2560;
        Assert.Equal(media + "1920.mp4", new VastController(url).videoUrl);
        Screen.width = 800;
        Screen.height = 600;
        Assert.Equal(media + "2560.mp4", new VastController(url).videoUrl);
        // A document with no media file leaves videoUrl and the impression list null rather than
        // empty.
        VastController empty = new VastController("http://" + Host + "/vast/empty.xml");
        Assert.Null(empty.videoUrl);
        Assert.Null(empty.impressionTrackingUrlList);
        // The error tracker is collected even without a media file.
        empty.RequestErrorTrack();
        RunUntil(() => Hits("track/empty-error") > 0);
        // A document that answers 404, directly or behind a wrapper, gives no media file either.
        Assert.Null(new VastController("http://" + Host + "/vast/missing.xml").videoUrl);
        Assert.Null(new VastController("http://" + Host + "/vast/dead-wrapper.xml").videoUrl);
    }

    [Fact]
    public void ThePlayerPingsEachVastTrackerOnce()
    {
        // After Completed, the half-second run lets any late or repeated tracker request arrive
        // before each one is counted.
        Load(3);
        RunUntil(() => states.Contains(AdState.Completed));
        RunUntil(() => Hits("track/complete") > 0);
        Run(0.5f);

        foreach (string tracker in new[] { "impression", "firstQuartile", "midpoint", "thirdQuartile", "complete" })
            Assert.Equal(1, Hits("track/" + tracker));
        Assert.Equal(0, Hits("track/error"));
    }
}
