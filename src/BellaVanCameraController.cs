/*
 * Lays out a camera rig as either side-by-side stereo viewports or a single full-screen view.
 * Update polls the screen size every frame, and RecalculateCameraRectIfNeeded compares it, along
 * with the VR mode, against cached values. Only on a change does it reapply camera activation,
 * culling masks, eye and reticle positions, and viewport rects. The VRModeEnabled setter, also
 * reached from OnValidate, toggles the separator and forces that recalculation.
 * setCorrectionFactor separately shifts each eye's projection sideways through SetVanishingPoint
 * and PerspectiveOffCenter.
 */
using UnityEngine;

public class BellaVanCameraController : MonoBehaviour
{
	public GameObject cameraWrapper;
	public Camera blackBGCamera;
	public Camera leftCamera;
	public Camera rightCamera;
	public GameObject logoAd;
	public GameObject retical;
	public GameObject reticalProgress;
	public GameObject stereoSeparator;
	public OpenDiveSensor sensor;
	public bool bellavanWorld;

	[SerializeField]
	private bool _VRModeEnabled = true;
	public bool VRModeEnabled {
		get {
			return _VRModeEnabled;
		}
		// The setter needs stereoSeparator assigned, and it forces a recalculation even when the
		// value is unchanged.
		set {
			_VRModeEnabled = value;
			stereoSeparator.SetActive (value);
			RecalculateCameraRectIfNeeded(true);
		}
	}

	private void OnValidate() {
		// Routes inspector edits of the serialized field through the setter, so the separator and
		// rects follow them.
		VRModeEnabled = _VRModeEnabled;
	}

	// Use this for initialization
	public void Start ()
	{
	}
	
	// Update is called once per frame
	public void Update ()
	{
		RecalculateCameraRectIfNeeded ();
	}

	private float offset = 0;
	private float correctionfactor = 0;
	/// <summary>
	/// These caches start at zero and false, so the first Update with a nonzero screen size
	/// triggers a layout.
	/// </summary>
	private int currentScreenWidth = 0;
	private int currentScreenHeight = 0;
	private bool currentVRModeEnabled = false;
	private void RecalculateCameraRectIfNeeded(bool force = false)
	{
		int width = Screen.width;
		int height = Screen.height;
		if (force || (currentVRModeEnabled != VRModeEnabled) || (width != currentScreenWidth) || (height != currentScreenHeight)) {


			if (VRModeEnabled) {
				blackBGCamera.gameObject.SetActive (true);
				leftCamera.gameObject.SetActive (true);
				rightCamera.gameObject.SetActive (true);

				if (bellavanWorld) {
					// Each eye sees its own named layer plus the common layer; GetMask builds the
					// bit mask from the layer names.
					leftCamera.cullingMask = LayerMask.GetMask (new string[] { "BellaVan Left World", "BellaVan Common World" });
					rightCamera.cullingMask = LayerMask.GetMask (new string[] { "BellaVan Right World", "BellaVan Common World" });
				} else {
					leftCamera.cullingMask = -1; // everything
					rightCamera.cullingMask = -1; // everything
				}
				// Only the left camera is moved; the right camera's position is never set here.
				leftCamera.transform.localPosition = new Vector3 (-0.03f, 0, 0);
				retical.transform.localPosition = new Vector3 (0.012f, retical.transform.localPosition.y, retical.transform.localPosition.z);
				reticalProgress.transform.localPosition = new Vector3 (0.012f, reticalProgress.transform.localPosition.y, reticalProgress.transform.localPosition.z);
				if (logoAd != null) {
					logoAd.transform.localPosition = new Vector3 (0, logoAd.transform.localPosition.y, logoAd.transform.localPosition.z);
				}
				
				float dpi = Screen.dpi;
				// Converts pixels to inches via Screen.dpi. A dpi of 0 (unknown) gives sizes of 0,
				// so the caps below do not apply.
				float screenWidth = dpi > 0 ? width / dpi : 0;
				float screenHeight = dpi > 0 ? height / dpi : 0;
				float currentXRect = 0.5f;
				// Each eye's width is capped at 4.1 inches combined. For example, at 400 dpi a
				// 2560 px width is 6.4 inches, giving 4.1/6.4/2 ≈ 0.32 per eye. The left eye then
				// spans 0.18–0.5 and the right eye 0.5–0.82.
				if (screenWidth > 4.1)
				{
					currentXRect = 4.1f/screenWidth/2;
				}
				float currentYRect = 1f;
				// At 400 dpi, 1440 px is 3.6 inches, so the height fraction becomes 2.3/3.6 ≈
				// 0.64, anchored at the bottom edge.
				if (screenHeight > 2.3)
				{
					currentYRect = 2.3f/screenHeight;
				}
				
				leftCamera.rect = new Rect(0.5f - currentXRect,
				                           0f,
				                           currentXRect,
				                           currentYRect);
				rightCamera.rect = new Rect(0.5f,
				                            0f,
				                            currentXRect,
				                            currentYRect);
			} else {
				blackBGCamera.gameObject.SetActive (false);
				leftCamera.gameObject.SetActive (true);
				rightCamera.gameObject.SetActive (false);

				if (bellavanWorld) {
					leftCamera.cullingMask = LayerMask.GetMask (new string[] { "BellaVan Left World", "BellaVan Common World" });
					// The right camera is disabled, renders no layers, and gets a zero-size rect,
					// so only the left camera fills the screen.
					rightCamera.cullingMask = 0; // nothing
				} else {
					leftCamera.cullingMask = -1; // everything
					rightCamera.cullingMask = 0; // nothing
				}
				
				leftCamera.transform.localPosition = new Vector3 (0, 0, 0);
				retical.transform.localPosition = new Vector3 (0, retical.transform.localPosition.y, retical.transform.localPosition.z);
				reticalProgress.transform.localPosition = new Vector3 (0, reticalProgress.transform.localPosition.y, reticalProgress.transform.localPosition.z);
				if (logoAd != null) {
					logoAd.transform.localPosition = new Vector3 (-0.012f, logoAd.transform.localPosition.y, logoAd.transform.localPosition.z);
				}

				leftCamera.rect = new Rect (0f, 0f, 1f, 1f);
				rightCamera.rect = new Rect (0f, 0f, 0f, 0f);
			}

			currentScreenWidth = width;
			currentScreenHeight = height;
			currentVRModeEnabled = VRModeEnabled;
		}
	}
	
	void SetVanishingPoint(Camera cam, Vector2 perspectiveOffset)
	{
		Matrix4x4 ogProjection = cam.projectionMatrix;
		// Since m00 = 2·near/(right−left), this recovers the full near-plane width.
		var frustumWidth = 2.0f * cam.nearClipPlane / ogProjection.m00;
		var frustumHeight = 2.0f * cam.nearClipPlane / ogProjection.m11;
		// Both edges move by the same offset, so the frustum keeps its width and only slides; a
		// positive x moves the window left.
		var l = -frustumWidth / 2.0f - perspectiveOffset.x;
		var r = l + frustumWidth;
		var b = -frustumHeight / 2.0f - perspectiveOffset.y;
		var t = b + frustumHeight;
		
		cam.projectionMatrix = PerspectiveOffCenter(l, r, b, t, cam.nearClipPlane, cam.farClipPlane);
	}
	
	/// <summary>
	/// Builds an off-center perspective matrix from near-plane bounds. Terms a and b are zero for a
	/// symmetric frustum, and e places −z in w for the perspective divide.
	/// </summary>
	static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far)
	{
		float x = 2.0f * near / (right - left);
		float y = 2.0f * near / (top - bottom);
		
		float a = (right + left) / (right - left);
		float b = (top + bottom) / (top - bottom);
		float c = -(far + near) / (far - near);
		
		float d = -(2.0f * far * near) / (far - near);
		float e = -1.0f;
		
		return new Matrix4x4
		{
			[0, 0] = x,
			[0, 1] = 0.0f,
			[0, 2] = a,
			[0, 3] = 0.0f,
			[1, 0] = 0.0f,
			[1, 1] = y,
			[1, 2] = b,
			[1, 3] = 0.0f,
			[2, 0] = 0.0f,
			[2, 1] = 0.0f,
			[2, 2] = c,
			[2, 3] = d,
			[3, 0] = 0.0f,
			[3, 1] = 0.0f,
			[3, 2] = e,
			[3, 3] = 0.0f
		};
	}
	
	public void setCorrectionFactor(float fac)
	{
		// The two eyes are shifted in opposite directions by ten times the factor; a factor of
		// 0.001 gives ±0.01 near-plane units.
		offset = fac * 10;
		correctionfactor = fac;
		SetVanishingPoint(leftCamera, new Vector2(offset, 0));
		SetVanishingPoint(rightCamera, new Vector2(-offset, 0));
	}
	
	public Quaternion Orientation
	{
		// Returns the wrapper's world rotation, not that of either eye camera.
		get { return cameraWrapper.transform.rotation; }
	}
	
}
