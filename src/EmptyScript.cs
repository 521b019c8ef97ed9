using UnityEngine;

/// <summary>
/// Has no state or behaviour; both Unity hooks are empty.
/// </summary>
public class EmptyScript : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
