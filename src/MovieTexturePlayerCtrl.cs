/*
 * Front-end for video playback that owns a user volume on a 0–10 scale and forwards every other
 * command and query to an engine. Awake binds the engine, hands it the target materials,
 * subscribes to its four events and restores a saved volume from PlayerPrefs. The volume is pushed
 * to the engine again in Start and when the first frame is ready. Engine events are re-exposed
 * through this class's own delegates, so callers subscribe here rather than on the engine.
 */
using UnityEngine;

public class MovieTexturePlayerCtrl : MonoBehaviour {

    private IMovieTextureEngine movieTextureEngine = null;
    public EasyMovieTextureEngine easyMovieTextureEngine;

    private const string VOLUME_PREFS_KEY = "BellaVanVRPlayerVolume";
    
    // Use this for initialization
    void Awake () {
        // Must come before anything touches Volume, because the Volume setter calls into
        // movieTextureEngine.
        movieTextureEngine = easyMovieTextureEngine;
        movieTextureEngine.SetTargetMaterials(targetMaterials);

        movieTextureEngine.OnReady += new IMovieTextureEngine.VideoReady(OnMovieTextureEngineReady);
		movieTextureEngine.OnEnd += new IMovieTextureEngine.VideoEnd(OnMovieTextureEngineEnd);
		movieTextureEngine.OnVideoError += new IMovieTextureEngine.VideoError(OnMovieTextureEngineVideoError);
		movieTextureEngine.OnVideoFirstFrameReady += new IMovieTextureEngine.VideoFirstFrameReady(OnMovieTextureEngineVideoFirstFrameReady);

        if (PlayerPrefs.HasKey(VOLUME_PREFS_KEY)) {
            // Goes through the setter, so the stored value is clamped again and written back to
            // PlayerPrefs.
            Volume = PlayerPrefs.GetInt(VOLUME_PREFS_KEY);
        }
        
	}

    void Start() {
        // Divides the integer step by 10 to get the engine's 0–1 level. The default step of 5
        // becomes 0.5.
        movieTextureEngine.SetVolume((float)Volume / 10);
    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public delegate void VideoReady();
    public VideoReady OnReady = null;
    public delegate void VideoEnd();
    public VideoEnd OnEnd = null;
    public delegate void VideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra);
    public VideoError OnVideoError = null;
	public delegate void VideoFirstFrameReady();
	public VideoFirstFrameReady OnVideoFirstFrameReady = null;

    public GameObject[] targetMaterials = null;
    private int _Volume = 5;
    public int Volume {
        get {
            return _Volume;
        }
        set {
            // Out-of-range values are clamped, so 14 becomes 10 and -3 becomes 0. The result is
            // sent to the engine as _Volume / 10 and saved at once, even when it has not changed.
            _Volume = Mathf.Clamp(value, 0, 10);
            movieTextureEngine.SetVolume((float)_Volume / 10);
            PlayerPrefs.SetInt(VOLUME_PREFS_KEY, _Volume);
            PlayerPrefs.Save();
        }
    }

    public void Load(string strFileName) {
        movieTextureEngine.Load(strFileName);
    }

    public void Play() {
        movieTextureEngine.Play();
    }

    public void Pause() {
        movieTextureEngine.Pause();
	}

	public void Stop() {
		movieTextureEngine.Stop ();
	}

    public void Unload() {
        movieTextureEngine.Unload();
    }

    public void SeekToPercent(float positionPercent) {
        movieTextureEngine.SeekToPercent(positionPercent);
    }

    public Texture2D GetVideoTexture() {
        return movieTextureEngine.GetVideoTexture();
    }

    public int GetSeekPosition() {
        return movieTextureEngine.GetSeekPosition();
    }

    public int GetDuration() {
        return movieTextureEngine.GetDuration();
    }

    public IMovieTextureEngineState GetCurrentState() {
        return movieTextureEngine.GetCurrentState();
    }

    public void VolumeUp() {
        // At 10 this stays at 10 because the setter clamps. VolumeDown likewise stops at 0.
        Volume++;
    }

    public void VolumeDown() {
        Volume--;
    }

    void OnMovieTextureEngineReady() {
        if (OnReady != null) {
            OnReady();
        }
    }

    void OnMovieTextureEngineEnd() {
        if (OnEnd != null) {
            OnEnd();
        }
    }

    void OnMovieTextureEngineVideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra) {
        if (OnVideoError != null) {
            OnVideoError(errorCode, errorCodeExtra);
        }
    }

	void OnMovieTextureEngineVideoFirstFrameReady() {
        // The volume is reapplied to the engine before listeners are notified.
        movieTextureEngine.SetVolume((float)Volume / 10);
        if (OnVideoFirstFrameReady != null) {
			OnVideoFirstFrameReady();
		}
	}
}
