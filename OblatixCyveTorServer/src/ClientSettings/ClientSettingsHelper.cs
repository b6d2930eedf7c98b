using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared.Screenshots.Image;

namespace Oblatix.CyveTor.Server.ClientSettings;

public static class ClientSettingsHelper
{
	/// <summary>
	/// Nullable input: null, like any unlisted value, throws ArgumentOutOfRangeException, so
	/// callers must supply a known format.
	/// </summary>
	public static ImageFormat ConvertToScreenshotImageFormat(this ClientSettingsScreenshotsImageFormat? format) => format switch
	{
		ClientSettingsScreenshotsImageFormat.Png => ImageFormat.Png,
		ClientSettingsScreenshotsImageFormat.Jpg => ImageFormat.Jpg,
		ClientSettingsScreenshotsImageFormat.Webp => ImageFormat.Webp,
		_ => throw new ArgumentOutOfRangeException(nameof(format), format, "Unsupported screenshot image format")
	};

	/// <summary>
	/// Never throws: null or any unlisted value falls back to Jpg, unlike the reverse conversion.
	/// </summary>
	public static ClientSettingsScreenshotsImageFormat ConvertToClientSettingsScreenshotFormat(ImageFormat? format) => format switch
	{
		ImageFormat.Png => ClientSettingsScreenshotsImageFormat.Png,
		ImageFormat.Jpg => ClientSettingsScreenshotsImageFormat.Jpg,
		ImageFormat.Webp => ClientSettingsScreenshotsImageFormat.Webp,
		_ => ClientSettingsScreenshotsImageFormat.Jpg
	};
}
