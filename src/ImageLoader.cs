using System.Collections;
using UnityEngine;

public class ImageLoader {

  public delegate void LoadedAction(Texture texture);

  /// <summary>
  /// Run via StartCoroutine; the callback gets the texture once the request completes.
  /// </summary>
  public static IEnumerator LoadTexture(string url, LoadedAction callback) {
    WWW www = new WWW(url);
    yield return www;

    if (callback != null) {
        callback(www.texture);
    }
  }
}
