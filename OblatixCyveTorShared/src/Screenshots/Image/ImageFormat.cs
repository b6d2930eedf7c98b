/*
 * Lists three image formats: PNG, JPEG and WebP.
 */
namespace Oblatix.CyveTor.Shared.Screenshots.Image
{
    public enum ImageFormat
    {
        Png,
        Jpg,
        Webp
    }
}
