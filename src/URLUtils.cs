/*
 * Treats a string as a URL when it is non-null and contains "://".
 */
using System;

public class URLUtils
{
    public static bool IsURL(String url)
    {
        return (url != null) && url.Contains("://");
    }
}
