using System;

namespace BellaVan
{
    /// <summary>
    /// VR video Rendering type
    /// </summary>
    public enum RenderingType
    {
        /// <summary>
        /// 360 mono video
        /// </summary>
        Video360Mono = 0,

        /// <summary>
        /// 360 stereo video
        /// </summary>
        Video360Stereo = 1,

        /// <summary>
        /// 180 mono video
        /// </summary>
        Video180Mono = 2,

        /// <summary>
        /// 180 stereo video
        /// </summary>
        Video180Stereo = 3,

        /// <summary>
        /// 2D linear video
        /// </summary>
        Video2D = 4,

        /// <summary>
        /// 2D frontal image
        /// </summary>
        Image2D = 5,

        /// <summary>
        /// 2D panoramic spherical image
        /// </summary>
        Image2DPanorama = 6,

        /// <summary>
        /// 360 mono panoramic spherical image
        /// </summary>
        Image360Mono = 7,

        /// <summary>
        /// 360 stereo panoramic spherical image
        /// </summary>
        Image360Stereo = 8
    }

    /// <summary>
    /// Type of VR video playback quality
    /// </summary>
    public enum VideoQualityType
    {
        /// <summary>
        /// Members run from lowest to highest resolution, so comparing their integer values
        /// compares quality. A new tier must go in its place by size, or that order breaks.
        /// </summary>
        Quality480P = 0,
        Quality720P = 1,
        Quality1080P = 2,
        Quality4K = 3,
        /// <summary>
        /// Highest tier. An integer above 4 cast to this type matches no member.
        /// </summary>
        Quality8K = 4
    }

    /// <summary>
    /// Type of ad impression
    /// </summary>
    public enum AdImpressionType
    {
        // 0	Impression type is Bellavan direct sales
        Direct = 0,

        // 1	Impression type is Bellavan ad network
        BellavanAdNetwork = 1,

        // 2	Impression type is passback
        Passback = 2,

        // 3	Undefined or unsupported impression type
        Unsupported = 3
    }

    /// <summary>
    /// state of ad request
    /// </summary>
    public enum AdState {
        /// <summary>
        /// ad not requested
        /// </summary>
        Idle,

        /// <summary>
        /// ad requested and loading
        /// </summary>
        Loading,

        /// <summary>
        /// ad loaded and ready to show
        /// </summary>
        Ready,

        /// <summary>
        /// ad showing
        /// </summary>
        Showing,

        /// <summary>
        /// completed show ad
        /// </summary>
        Completed,

        /// <summary>
        /// ad request failed
        /// </summary>
        Failed
    }
}
