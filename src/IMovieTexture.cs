/*
 * Declares two enums for a movie texture engine: its playback states and its numbered error codes.
 */
using UnityEngine;

public enum IMovieTextureEngineState {
    NOT_READY           = 0,
    READY               = 1,
    END                 = 2,
    PLAYING             = 3,
    PAUSED              = 4,
    STOPPED             = 5,
    ERROR               = 6
};

public enum IMovieTextureEngineError {
    /// <summary>
    /// Error codes mix positive and negative values; each hex comment is the 32-bit
    /// two's-complement form of the value, e.g. -1004 is 0xfffffc14.
    /// </summary>
    MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK              = 200,  // 0x000000c8
    MEDIA_ERROR_IO                                              = -1004,// 0xfffffc14
    MEDIA_ERROR_MALFORMED                                       = -1007,// 0xfffffc11
    MEDIA_ERROR_TIMED_OUT                                       = -110, // 0xffffff92
    MEDIA_ERROR_UNSUPPORTED                                     = -1010,// 0xfffffc0e
    MEDIA_ERROR_SERVER_DIED                                     = 100,  // 0x00000064
    MEDIA_ERROR_UNKNOWN                                         = 1
};
