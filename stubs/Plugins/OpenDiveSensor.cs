// Stand-in for the head sensor add-on. It does nothing: the host's part turns the camera wrapper
// that carries it, as a head would.
using UnityEngine;

public class OpenDiveSensor : MonoBehaviour { }
