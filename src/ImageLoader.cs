using System.Collections;
using UnityEngine;

public class ImageLoader {

  public delegate void LoadedAction(Texture texture);

  /// <summary>
  /// Run via StartCoroutine; the callback gets the texture once the request succeeds, and is not
  /// called if it fails.
  /// </summary>
  public static IEnumerator LoadTexture(string url, LoadedAction callback) {
    using (WWW www = new WWW(url)) {
      yield return www;

      if (callback != null && string.IsNullOrEmpty(www.error)) {
          callback(www.texture);
      }
    }
  }
}
