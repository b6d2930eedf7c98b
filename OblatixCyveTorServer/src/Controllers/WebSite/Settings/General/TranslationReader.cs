/*
 * Finds translation JSON files on disk. The folder comes from the "translations.path" setting or,
 * when that is null, a "Translations" folder under the content root. It and the default language
 * are read from settings on first access and then kept.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Oblatix.CyveTor.Shared.AppSettings;
	using Oblatix.CyveTor.Shared.Helpers;
	using Microsoft.AspNetCore.Hosting;

	public class TranslationReader
	{
		private const string TranslationFileExtension = "json";
		private readonly Lazy<string> _translationsFolderPath;
		private readonly Lazy<string> _defaultTranslationLanguage;

		public TranslationReader(IWebHostEnvironment environment, GlobalAppSettings appSettings)
		{
			_translationsFolderPath = new Lazy<string>(
				() => appSettings.GetSnapshot().Get<string>(("translations.path")) 
						?? Path.Combine(environment.ContentRootPath, "Translations"));
			_defaultTranslationLanguage = new Lazy<string>(() => appSettings.GetSnapshot().Get<string>("translations.defaultTranslation"));
		}

		public string DefaultTranslationLanguage => _defaultTranslationLanguage.Value;

		public string TranslationsFolderPath => _translationsFolderPath.Value;

		public string GetTranslationPath(string language)
		{
			// Matching is case-sensitive on the name without extension, so "en" finds "en.json"
			// but not "EN.json". The result is null when nothing matches.
			return EnumerateTranslationPaths().
				FirstOrDefault(a => Path.GetFileNameWithoutExtension(a).Equals(language));
		}

		public IEnumerable<string> EnumerateTranslationPaths()
		{
			// The extension check ignores case, so "fr.JSON" is listed too.
			return Directory.EnumerateFiles(TranslationsFolderPath).
				Where(a => Path.GetExtension(a).EqualsIgnoringCase("." + TranslationFileExtension));
		}
	}
}
