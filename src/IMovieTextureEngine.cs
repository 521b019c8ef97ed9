/*
 * Defines what a video playback backend must provide. It declares commands for loading, playing,
 * seeking and volume, and queries for texture, position, duration and state. Four public delegate
 * fields let implementations report readiness, end of playback, errors and the first decoded
 * frame.
 */
using UnityEngine;

public abstract class IMovieTextureEngine : MonoBehaviour {

    public delegate void VideoReady();
    public VideoReady OnReady = null;
    public delegate void VideoEnd();
    public VideoEnd OnEnd = null;
    public delegate void VideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra);
    public VideoError OnVideoError = null;
    public delegate void VideoFirstFrameReady();
    public VideoFirstFrameReady OnVideoFirstFrameReady = null;

    public abstract void SetTargetMaterials(GameObject[] targetMaterials);
    public abstract void Load(string strFileName);
    public abstract void Play();
    public abstract void Pause();
    public abstract void Stop();
    public abstract void Unload();
    public abstract void SeekToPercent(float positionPercent);
    public abstract void SetVolume(float volumePercent);
    public abstract float GetVolume();
    public abstract Texture2D GetVideoTexture();
    public abstract int GetSeekPosition();
    public abstract int GetDuration();
    public abstract IMovieTextureEngineState GetCurrentState();
}
