/*
 * Gaze-driven button. Each frame it casts a ray along the main camera's view. While that ray hits
 * the button's own collider, it fills a progress material until the hover time elapses, then fires
 * OnClicked once. Looking away resets it.
 */
using UnityEngine;

//This is provides common/expected state transitions for button like
//functions. For example: IDLE -> HOVER -> CLICKED -> IDLE
public class VRButton : MonoBehaviour {
	public delegate void ClickAction();
	public event ClickAction OnClicked;
	public GameObject progress;
	public float hoverTimeToClick = 1.5f;
	private enum State {
		IDLE,
		HOVER,
		CLICKED
	};
	private State currentState = State.IDLE;
	private Collider sphereCollider;
	private Renderer progressRenderer;
	private float startTime;

	[SerializeField]
	private bool _disabled = false;
	public bool disabled {
		get {
			return _disabled;
		}
		set {
			_disabled = value;
			if (_disabled) {
				// change color of sphere
				GetComponent<SpriteRenderer> ().color = new Color (0.5f, 0.5f, 0.5f);
				GetComponent<Collider> ().enabled = false;
				progress.SetActive (false);
			} else {
				// change color of sphere
				GetComponent<SpriteRenderer> ().color = new Color (1.0f, 1.0f, 1.0f);
				GetComponent<Collider> ().enabled = true;
				progress.SetActive (true);
			}
		}
	}

	// Use this for initialization
	void Start () {
		sphereCollider = GetComponent<Collider> ();
		progressRenderer = progress.GetComponent<Renderer> ();
	}
	
	// Update is called once per frame
	void Update () {
		// Without a main camera there is no gaze this frame, and the state is left untouched.
		if (Camera.main == null) {
			return;
		}
		Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
		RaycastHit hit;

		if (sphereCollider.Raycast (ray, out hit, 10000.0f)) {
			// Once clicked, the button stays inert and its progress frozen until the gaze leaves
			// and ResetState returns it to IDLE.
			if (currentState == State.CLICKED) {
				return;
			}

			if (currentState == State.IDLE) {
				currentState = State.HOVER;
				startTime = Time.time;
			}

			float currTime = Time.time;
			// The cutoff is the elapsed fraction of the hover time. For example, 0.75 s into a 1.5
			// s hover gives 0.5.
			progressRenderer.material.SetFloat ("_Cutoff", (currTime - startTime) / hoverTimeToClick);

			if (currentState == State.HOVER && currTime - startTime >= hoverTimeToClick) {
				currentState = State.CLICKED;
				if (OnClicked != null) {
					OnClicked ();
				}
			}
		} else {
			ResetState ();
		}
	}    

	public void ResetState() {
		progressRenderer.material.SetFloat ("_Cutoff", 0.0f);
		currentState = State.IDLE;
	}

	public void ForceStateClicked() {
		// Puts the button in CLICKED without firing OnClicked, so it cannot fire until the gaze
		// has left it.
		currentState = State.CLICKED;
	}

	public void OnValidate() {
		// Update prop immediately in editor
		this.disabled = this._disabled;
	}
}
