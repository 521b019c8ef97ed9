/*
 * Offers a tagged debug log call whose body is empty, so nothing is output.
 */
using UnityEngine;

public class Logger
{
    public static void DebugLog(string tag, object message)
    {
    }
}
