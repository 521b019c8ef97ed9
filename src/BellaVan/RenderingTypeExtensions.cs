/*
 * Adds an extension method that reports whether a rendering type is one of the three 2D modes: 2D
 * video, 2D image or 2D panorama image.
 */
namespace BellaVan
{
  public static class RenderingTypeExtensions {
      public static bool IsIn2DMode(this RenderingType renderingType) {
          return renderingType == RenderingType.Video2D ||
                  renderingType == RenderingType.Image2D ||
                  renderingType == RenderingType.Image2DPanorama;
      }
  }
}
