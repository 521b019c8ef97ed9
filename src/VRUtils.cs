/*
 * Reads VRSettings.loadedDeviceName through reflection. If that property is not found, the methods
 * fall back to an empty name or to false. The device checks lower-case the name and compare it
 * exactly with "daydream", "cardboard" or "oculus". isNativeVR reports true whenever the reported
 * name is not empty.
 */
using System;
using UnityEngine;

public class VRUtils
{
    public static string loadedDeviceName()
    {
        if (typeof(UnityEngine.VR.VRSettings).GetProperty("loadedDeviceName") != null)
        {
            var deviceName = typeof(UnityEngine.VR.VRSettings).GetProperty("loadedDeviceName").GetValue(null, null);
            return deviceName as string;
        }
        return "";
    }

    public static bool isDaydream()
    {
        if (typeof(UnityEngine.VR.VRSettings).GetProperty("loadedDeviceName") != null)
        {
            var deviceName = typeof(UnityEngine.VR.VRSettings).GetProperty("loadedDeviceName").GetValue(null, null);
            // Lower-casing makes the check case-insensitive, so "Daydream" also matches.
            return (deviceName as string).ToLower() == "daydream";
        }
        return false;
    }

    public static bool isCardboard()
    {
        if (typeof(UnityEngine.VR.VRSettings).GetProperty("loadedDeviceName") != null)
        {
            var deviceName = typeof(UnityEngine.VR.VRSettings).GetProperty("loadedDeviceName").GetValue(null, null);
            return (deviceName as string).ToLower() == "cardboard";
        }
        return false;
    }

    public static bool isOculus()
    {
        if (typeof(UnityEngine.VR.VRSettings).GetProperty("loadedDeviceName") != null)
        {
            var deviceName = typeof(UnityEngine.VR.VRSettings).GetProperty("loadedDeviceName").GetValue(null, null);
            return (deviceName as string).ToLower() == "oculus";
        }
        return false;
    }

    public static bool isNativeVR()
    {
        // An empty name, whether from the fallback or reported by the setting itself, counts as no
        // native VR device.
        return (loadedDeviceName() != "");
    }
}
