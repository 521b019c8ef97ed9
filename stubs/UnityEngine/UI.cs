// Stand-in for the engine's UI and VR modules: buttons with their click events, text, raw
// images, the loaded VR device's name and the head tracking that the host's part sets.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.UI
{
    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEngine.Events.UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Text : Behaviour
    {
        public string text;
    }

    public class RawImage : Behaviour
    {
        public Texture texture;
    }
}

namespace UnityEngine.VR
{
    public static class VRSettings
    {
        /// <summary>Empty when no VR device is loaded.</summary>
        public static string loadedDeviceName { get; set; } = "";
    }

    public enum VRNode { CenterEye }

    public static class InputTracking
    {
        /// <summary>The head's rotation as the device reports it, set by the host's part.</summary>
        public static Quaternion headRotation = Quaternion.identity;
        internal static Quaternion recenter = Quaternion.identity;

        public static Quaternion GetLocalRotation(VRNode node) { return Quaternion.Inverse(recenter) * headRotation; }

        /// <summary>The current heading becomes straight ahead.</summary>
        public static void Recenter() { recenter = Quaternion.Euler(0, headRotation.eulerAngles.y, 0); }
    }
}
