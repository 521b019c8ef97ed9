/*
 * Checks the static helpers inside a scene. Angle differences wrap by whole turns, and the ease
 * curve clamps its input. URL detection needs a scheme, and the VR checks follow the loaded device
 * name. A RectTransform maps to a screen rect measured from the top, and the image loader passes a
 * downloaded texture to its callback only when the download succeeds.
 */
using UnityEngine;
using UnityEngine.VR;
using Xunit;

public class HelperTests : SceneTest
{
    [Fact]
    public void AngleDiffWrapsIntoHalfTurns()
    {
        // The result is the first angle minus the second, wrapped by whole turns: 350 − 10 = 340
        // becomes −20, and 10 − 350 = −340 becomes 20.
        Assert.Equal(-20, AngleHelpers.AngleDiff(350, 10));
        Assert.Equal(20, AngleHelpers.AngleDiff(10, 350));
        // 725 is over two turns; 725 − 720 = 5, so wrapping removes as many turns as needed.
        Assert.Equal(5, AngleHelpers.AngleDiff(725, 0));
        Assert.Equal(20, AngleHelpers.AngleDiffAbs(350, 10));
    }

    [Fact]
    public void EaseInEaseOutIsClamped()
    {
        // Inputs outside 0..1 clamp to the end values rather than overshooting.
        Assert.Equal(0, AnimationUtils.EaseInEaseOut(-1));
        // This matches the smoothstep form 3t² − 2t³: 0.1875 − 0.03125 = 0.15625 at t = 0.25.
        Assert.Equal(0.15625f, AnimationUtils.EaseInEaseOut(0.25f));
        Assert.Equal(1, AnimationUtils.EaseInEaseOut(2));
    }

    [Fact]
    public void UrlsNeedAScheme()
    {
        Assert.True(URLUtils.IsURL("http://a"));
        // A protocol-relative address has no scheme and does not count, and null gives false
        // instead of throwing.
        Assert.False(URLUtils.IsURL("//a"));
        Assert.False(URLUtils.IsURL(null));
    }

    [Fact]
    public void VRUtilsReadTheLoadedDevice()
    {
        // The loaded device name starts empty in each test's scene, so no VR check passes yet.
        Assert.False(VRUtils.isNativeVR());
        Assert.False(VRUtils.isDaydream());
        // Setting the device name is enough to change every check; Daydream counts as native VR.
        VRSettings.loadedDeviceName = "Daydream";
        Assert.True(VRUtils.isNativeVR());
        Assert.True(VRUtils.isDaydream());
        Assert.False(VRUtils.isCardboard());
        Assert.False(VRUtils.isOculus());
        Assert.Equal("Daydream", VRUtils.loadedDeviceName());
    }

    [Fact]
    public void RectTransformMapsToATopDownScreenRect()
    {
        RectTransform bar = new GameObject().AddComponent<RectTransform>();
        bar.position = new Vector3(960, 60, 0);
        bar.sizeDelta = new Vector2(1600, 20);
        bar.localScale = new Vector3(0.5f, 1, 1);

        Rect rect = ScreenUtils.RectTransformToScreenSpace(bar);

        // Width is 1600 × 0.5 = 800, centred on x 960, so the left edge is 560. The top edge sits
        // at 60 + 20/2 = 70 from the bottom and is flipped to count from the top of the screen,
        // giving 1010.
        Assert.Equal(new Rect(560, 1010, 800, 20), rect);
    }

    [Fact]
    public void ImageLoaderHandsOnTheLoadedTexture()
    {
        Texture loaded = null;
        // The coroutine needs a MonoBehaviour host to run on, and EmptyScript serves that role.
        new GameObject().AddComponent<EmptyScript>().StartCoroutine(
            ImageLoader.LoadTexture("http://" + Host + "/media/endcard.png", texture => loaded = texture));

        RunUntil(() => loaded != null);

        Assert.Equal(600, loaded.width);
        Assert.Equal(300, loaded.height);

        // A failed download hands on nothing, so the caller keeps its placeholder.
        loaded = null;
        new GameObject().AddComponent<EmptyScript>().StartCoroutine(
            ImageLoader.LoadTexture("http://" + Host + "/media/missing.png", texture => loaded = texture));
        // Waiting until the server has seen the request proves the download was tried. The extra
        // half second gives a late callback time to fire.
        RunUntil(() => Hits("media/missing.png") > 0);
        Run(0.5f);
        Assert.Null(loaded);
    }
}
