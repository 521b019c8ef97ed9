// Stand-in for the video decoder add-on. It fetches the file it is given (HTTP or a path) and
// plays it against game time, raising the add-on's events from its Update; it decodes nothing,
// so the clip's length and frame size are public fields with defaults.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class EasyMovieTextureMediaPlayerCtrl : MonoBehaviour
{
    public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

    public enum MEDIAPLAYER_ERROR
    {
        MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK = 200,
        MEDIA_ERROR_IO = -1004,
        MEDIA_ERROR_MALFORMED = -1007,
        MEDIA_ERROR_TIMED_OUT = -110,
        MEDIA_ERROR_UNSUPPORTED = -1010,
        MEDIA_ERROR_SERVER_DIED = 100,
        MEDIA_ERROR_UNKNOWN = 1
    }

    public delegate void VideoReady();
    public delegate void VideoEnd();
    public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);
    public delegate void VideoFirstFrameReady();
    public VideoReady OnReady;
    public VideoEnd OnEnd;
    public VideoError OnVideoError;
    public VideoFirstFrameReady OnVideoFirstFrameReady;

    public GameObject[] m_TargetMaterial;
    public string m_strFileName = "";
    /// <summary>The length every clip is taken to have, in milliseconds, and its frame size.</summary>
    public int clipLengthMs = 8000;
    public int frameWidth = 1920, frameHeight = 1080;
    /// <summary>The last volume set, from 0 to 1.</summary>
    public float volume = 1;

    static readonly HttpClient client = new HttpClient();
    MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
    Task<bool> loading;
    float positionMs;
    bool firstFrameShown;
    Texture2D frame;

    public void Load(string strFileName)
    {
        m_strFileName = strFileName;
        state = MEDIAPLAYER_STATE.NOT_READY;
        positionMs = 0;
        firstFrameShown = false;
        loading = Fetch(strFileName);
    }

    static async Task<bool> Fetch(string file)
    {
        try
        {
            if (file == null) return false;
            if (!file.StartsWith("http:") && !file.StartsWith("https:")) return File.Exists(file);
            using (HttpResponseMessage response = await client.GetAsync(file))
                return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }

    void Update()
    {
        if (loading != null && loading.IsCompleted)
        {
            bool found = loading.Result;
            loading = null;
            state = found ? MEDIAPLAYER_STATE.READY : MEDIAPLAYER_STATE.ERROR;
            if (found && OnReady != null) OnReady();
            if (!found && OnVideoError != null) OnVideoError(MEDIAPLAYER_ERROR.MEDIA_ERROR_IO, MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN);
        }
        if (state != MEDIAPLAYER_STATE.PLAYING) return;
        if (!firstFrameShown)
        {
            firstFrameShown = true;
            // A blank texture of the set frame size marks the first frame. Unlike the real add-on,
            // which draws decoded video into its texture, no picture is ever written into this
            // one, so GetVideoTexture returns the same empty texture for the whole clip.
            frame = new Texture2D(frameWidth, frameHeight);
            if (OnVideoFirstFrameReady != null) OnVideoFirstFrameReady();
            return;
        }
        positionMs = Math.Min(positionMs + Time.deltaTime * 1000, clipLengthMs);
        if (positionMs >= clipLengthMs)
        {
            state = MEDIAPLAYER_STATE.END;
            if (OnEnd != null) OnEnd();
        }
    }

    public void Play()
    {
        if (state == MEDIAPLAYER_STATE.READY || state == MEDIAPLAYER_STATE.PAUSED || state == MEDIAPLAYER_STATE.STOPPED || state == MEDIAPLAYER_STATE.END)
        {
            if (state == MEDIAPLAYER_STATE.END) positionMs = 0;
            state = MEDIAPLAYER_STATE.PLAYING;
        }
    }

    public void Pause()
    {
        if (state == MEDIAPLAYER_STATE.PLAYING) state = MEDIAPLAYER_STATE.PAUSED;
    }

    public void Stop()
    {
        if (state != MEDIAPLAYER_STATE.NOT_READY && state != MEDIAPLAYER_STATE.ERROR)
        {
            state = MEDIAPLAYER_STATE.STOPPED;
            positionMs = 0;
        }
    }

    public void UnLoad()
    {
        loading = null;
        state = MEDIAPLAYER_STATE.NOT_READY;
        positionMs = 0;
        frame = null;
    }

    public void SeekTo(int iSeek)
    {
        if (state != MEDIAPLAYER_STATE.NOT_READY && state != MEDIAPLAYER_STATE.ERROR) positionMs = Mathf.Clamp(iSeek, 0, clipLengthMs);
    }

    public void SetVolume(float fVolume) { volume = fVolume; }
    public Texture2D GetVideoTexture() { return frame; }
    public int GetSeekPosition() { return (int)positionMs; }
    public int GetDuration() { return state == MEDIAPLAYER_STATE.NOT_READY || state == MEDIAPLAYER_STATE.ERROR ? 0 : clipLengthMs; }
    public MEDIAPLAYER_STATE GetCurrentState() { return state; }
}
