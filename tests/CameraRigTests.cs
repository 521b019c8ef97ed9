/*
 * Checks the stereo camera rig taken from the player prefab: the viewports and culling masks it
 * sets when VR mode is toggled, the layout it recomputes each update from the screen size and
 * density, and the opposite horizontal shifts a correction factor puts into the two eyes'
 * projection matrices.
 */
using UnityEngine;
using Xunit;

public class CameraRigTests : SceneTest
{
    /// <summary>
    /// Instantiates the player prefab by name and returns the camera rig its player controller
    /// holds.
    /// </summary>
    static BellaVanCameraController Rig()
    {
        GameObject player = (GameObject)Object.Instantiate(Resources.Load(Example.PlayerPrefab.Name));
        return player.GetComponent<BellaVanVRPlayerController>().bellavanVRCam;
    }

    [Fact]
    public void VRModeLaysOutTwoEyesOrOneScreen()
    {
        BellaVanCameraController rig = Rig();
        // The left eye keeps this mask whether VR mode is on or off.
        int leftWorld = LayerMask.GetMask("BellaVan Left World", "BellaVan Common World");

        rig.VRModeEnabled = true;
        // 1920 px at 400 dpi is 4.8 in: each eye gets 4.1 / 4.8 / 2 of the width; 2.7 in high gets 2.3 / 2.7.
        Assert.Equal(new Rect(0.5f - 4.1f / 4.8f / 2, 0, 4.1f / 4.8f / 2, 2.3f / 2.7f), rig.leftCamera.rect);
        Assert.Equal(new Rect(0.5f, 0, 4.1f / 4.8f / 2, 2.3f / 2.7f), rig.rightCamera.rect);
        Assert.True(rig.blackBGCamera.gameObject.activeSelf && rig.rightCamera.gameObject.activeSelf && rig.stereoSeparator.activeSelf);
        Assert.Equal(leftWorld, rig.leftCamera.cullingMask);
        Assert.Equal(LayerMask.GetMask("BellaVan Right World", "BellaVan Common World"), rig.rightCamera.cullingMask);
        Assert.Equal(-0.03f, rig.leftCamera.transform.localPosition.x);

        rig.VRModeEnabled = false;
        Assert.Equal(new Rect(0, 0, 1, 1), rig.leftCamera.rect);
        // Out of VR mode the right camera gets an empty viewport and no layers, while the left
        // takes the whole screen.
        Assert.Equal(new Rect(0, 0, 0, 0), rig.rightCamera.rect);
        Assert.False(rig.blackBGCamera.gameObject.activeSelf || rig.rightCamera.gameObject.activeSelf || rig.stereoSeparator.activeSelf);
        Assert.Equal(leftWorld, rig.leftCamera.cullingMask);
        Assert.Equal(0, rig.rightCamera.cullingMask);

        // With bellavanWorld off both eyes render every layer, since -1 has all bits set.
        rig.bellavanWorld = false;
        rig.VRModeEnabled = true;
        Assert.Equal(-1, rig.leftCamera.cullingMask);
        Assert.Equal(-1, rig.rightCamera.cullingMask);
    }

    [Fact]
    public void LayoutFollowsTheScreenSizeInUpdate()
    {
        BellaVanCameraController rig = Rig();
        rig.VRModeEnabled = true;

        Screen.width = 800;
        Screen.height = 400;
        // The layout is recomputed in Update, so the new size takes effect only after Run.
        Run(0.05f);

        // 2 in wide and 1 in high fit: each eye takes half the width and the full height.
        Assert.Equal(new Rect(0, 0, 0.5f, 1), rig.leftCamera.rect);

        // An unknown density (0) leaves the size in inches unknown: nothing is capped either.
        Screen.width = 1920;
        Screen.dpi = 0;
        Run(0.05f);
        Assert.Equal(new Rect(0, 0, 0.5f, 1), rig.leftCamera.rect);
    }

    [Fact]
    public void CorrectionFactorShiftsTheEyesApart()
    {
        BellaVanCameraController rig = Rig();
        Matrix4x4 before = rig.leftCamera.projectionMatrix;

        // A factor of 0.01 makes the left eye's m02 negative and the right's its exact opposite,
        // while the scale terms m00 and m11 stay as before, to four places.
        rig.setCorrectionFactor(0.01f);

        Matrix4x4 left = rig.leftCamera.projectionMatrix, right = rig.rightCamera.projectionMatrix;
        Assert.True(left.m02 < 0);
        Assert.Equal(-left.m02, right.m02, 4);
        Assert.Equal(before.m00, left.m00, 4);
        Assert.Equal(before.m11, left.m11, 4);
    }
}
