/*
 * Adapts an EasyMovieTexture media player control to the abstract IMovieTextureEngine interface.
 * Load, play, seek, volume and similar commands pass straight through to the wrapped
 * mediaPlayerCtrl. Its ready, end, error and first-frame events are relayed into the base class's
 * delegates, with error codes and player states translated into this program's own enums. The
 * wrapped control must be assigned before Start runs, because Start subscribes to its events.
 * Events it raises before then are not relayed.
 */
using UnityEngine;

public class EasyMovieTextureEngine : IMovieTextureEngine {

    /// <summary>
    /// Wrapped player. Every method here dereferences it, so it must be assigned before any of them
    /// run.
    /// </summary>
    public EasyMovieTextureMediaPlayerCtrl mediaPlayerCtrl;

    /// <summary>
    /// Last volume passed to SetVolume. GetVolume answers from it without asking the player, and it
    /// is reapplied whenever the player reports READY. It stays 0 until SetVolume is first called.
    /// </summary>
    private float _volumePercent = 0.0f;

    // Use this for initialization
    void Start()
    {
        mediaPlayerCtrl.OnReady += new EasyMovieTextureMediaPlayerCtrl.VideoReady(OnMediaPlayerCtrlReady);
        mediaPlayerCtrl.OnEnd += new EasyMovieTextureMediaPlayerCtrl.VideoEnd(OnMediaPlayerCtrlEnd);
        mediaPlayerCtrl.OnVideoError += new EasyMovieTextureMediaPlayerCtrl.VideoError(OnMediaPlayerCtrlVideoError);
        mediaPlayerCtrl.OnVideoFirstFrameReady += new EasyMovieTextureMediaPlayerCtrl.VideoFirstFrameReady(OnMediaPlayerCtrlVideoFirstFrameReady);
    }

    // Update is called once per frame
    void Update()
    {

    }

    public override void SetTargetMaterials(GameObject[] targetMaterials) {
        mediaPlayerCtrl.m_TargetMaterial = targetMaterials;
    }

    public override void Load(string strFileName) {
        mediaPlayerCtrl.Load(strFileName);
    }

    public override void Play() {
        mediaPlayerCtrl.Play();
    }

    public override void Pause() {
        mediaPlayerCtrl.Pause();
	}

	public override void Stop() {
		mediaPlayerCtrl.Stop ();
	}

    public override void Unload() {
        mediaPlayerCtrl.UnLoad();
        mediaPlayerCtrl.m_strFileName = "";
    }

    public override void SeekToPercent(float positionPercent) {
        // Scales the duration by the percentage and rounds to the nearest int. For example, 25
        // with a duration of 200000 gives 200000 * 25 / 100 = 50000. Nothing clamps the input, and
        // a zero duration always seeks to 0.
        mediaPlayerCtrl.SeekTo(Mathf.RoundToInt(positionPercent * GetDuration() / 100));
    }

    public override void SetVolume(float volumePercent) {
        // Passed through unchanged. Despite the parameter name, the controller in this program
        // supplies 0 to 1: its 0–10 volume step divided by 10.
        _volumePercent = volumePercent;
        mediaPlayerCtrl.SetVolume(_volumePercent);
    }

    public override float GetVolume() {
        return _volumePercent;
    }

    public override Texture2D GetVideoTexture() {
        return mediaPlayerCtrl.GetVideoTexture();
    }

    public override int GetSeekPosition() {
        return mediaPlayerCtrl.GetSeekPosition();
    }

    public override int GetDuration() {
        return mediaPlayerCtrl.GetDuration();
    }

    public override IMovieTextureEngineState GetCurrentState() {
        switch (mediaPlayerCtrl.GetCurrentState()) {
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY:
                return IMovieTextureEngineState.NOT_READY;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_STATE.READY:
                // Reapplies the stored volume on every poll that finds the player READY, so a
                // volume set before the player became ready still takes effect.
                mediaPlayerCtrl.SetVolume(_volumePercent);
                return IMovieTextureEngineState.READY;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_STATE.END:
                return IMovieTextureEngineState.END;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING:
                return IMovieTextureEngineState.PLAYING;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED:
                return IMovieTextureEngineState.PAUSED;
			case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED:
				return IMovieTextureEngineState.STOPPED;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR:
                return IMovieTextureEngineState.ERROR;
            // Any player state without a mapping above is reported as NOT_READY.
            default:
                return IMovieTextureEngineState.NOT_READY;
        }
    }

    /// <summary>
    /// Each relay follows one pattern: check whether a listener is attached to the base-class
    /// delegate, then invoke it with no further work.
    /// </summary>
    void OnMediaPlayerCtrlReady() {
        if (OnReady != null) {
            OnReady();
        }
    }

    void OnMediaPlayerCtrlEnd() {
        if (OnEnd != null) {
            OnEnd();
        }
    }

    void OnMediaPlayerCtrlVideoError(EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra) {
        if (OnVideoError != null) {
            // The primary and extra codes are translated separately before the listener receives
            // them.
            OnVideoError(convertToMovieTextureEngineError(errorCode), convertToMovieTextureEngineError(errorCodeExtra));
        }
    }

    void OnMediaPlayerCtrlVideoFirstFrameReady() {
        if (OnVideoFirstFrameReady != null) {
            OnVideoFirstFrameReady();
        }
    }

    /// <summary>
    /// Maps each player error code to the engine error of the same name. MEDIA_ERROR_UNKNOWN and
    /// any value not listed fall through to MEDIA_ERROR_UNKNOWN.
    /// </summary>
    IMovieTextureEngineError convertToMovieTextureEngineError(EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode) {
        switch (errorCode) {
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK:
                return IMovieTextureEngineError.MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_IO:
                return IMovieTextureEngineError.MEDIA_ERROR_IO;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_MALFORMED:
                return IMovieTextureEngineError.MEDIA_ERROR_MALFORMED;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_TIMED_OUT:
                return IMovieTextureEngineError.MEDIA_ERROR_TIMED_OUT;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED:
                return IMovieTextureEngineError.MEDIA_ERROR_UNSUPPORTED;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_SERVER_DIED:
                return IMovieTextureEngineError.MEDIA_ERROR_SERVER_DIED;
            case EasyMovieTextureMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN:
            default:
                return IMovieTextureEngineError.MEDIA_ERROR_UNKNOWN;
        }
    }

}
