/*
 * Serves the translation JSON for the current display language from a one-entry in-memory cache.
 * Each call reads the language from the app settings snapshot and stats the file under
 * ContentRootPath/Translations. It reuses the cached object only while language, file length and
 * last write time all match. Otherwise it rereads the file, wraps it as an application/json
 * FileContentResult, builds an ETag and replaces the cache entry.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General
{
    public class TranslationCache
    {
        /// <summary>
        /// Single shared entry. It is replaced as a whole, never mutated, so readers always see one
        /// consistent object.
        /// </summary>
        private TranslationCacheObject _cachedTranslationFile;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IWebHostEnvironment _environment;
        
        public TranslationCache(GlobalAppSettings globalAppSettings, IWebHostEnvironment environment)
        {
            _globalAppSettings = globalAppSettings;
            _environment = environment;
        }

        public async Task<TranslationCacheObject> GetAsync(CancellationToken cancellationToken)
        {
            var language = _globalAppSettings.GetSnapshot().GetDisplayLanguage();
            // A display language of "en", for example, resolves to
            // ContentRootPath/Translations/en.json.
            var translationFilePath = Path.Combine(_environment.ContentRootPath, "Translations", $"{language}.json");

            var translationFileInfo = new FileInfo(translationFilePath);

            // Copied to a local so the checks and the returned value use the same instance even if
            // a concurrent call swaps the field.
            var cachedFile = _cachedTranslationFile;
            // Any of the four conditions forces a reload. A change in size alone or in timestamp
            // alone is enough, so editing the file on disk refreshes the cache without a restart.
            if (cachedFile == null ||
                language != cachedFile.Language ||
                translationFileInfo.Length != cachedFile.Length ||
                translationFileInfo.LastWriteTimeUtc != cachedFile.LastUpdatedUtc)
            {
                // FileInfo.Length above already throws FileNotFoundException if the file is
                // missing, so a missing translation fails before this read.
                var translation = new FileContentResult(
                    await File.ReadAllBytesAsync(translationFilePath, cancellationToken).ConfigureAwait(false),
                    "application/json");

                var newCached = new TranslationCacheObject(
                    language,
                    translationFileInfo.Length, 
                    translationFileInfo.LastWriteTimeUtc,
                    translation,
                    etag: CreateETag(language, translationFileInfo.Length, translationFileInfo.LastWriteTimeUtc));

                // Two concurrent misses can both read the file, and the later assignment wins.
                // Both results describe the same file state.
                _cachedTranslationFile = newCached;

                return newCached;
            }
            else
            {
                return cachedFile;
            }
        }

        /// <summary>
        /// Hashes language, length and ISO 8601 write time joined by newlines, then wraps the
        /// result in double quotes as HTTP entity tags require. The tag changes exactly when the
        /// reload condition would.
        /// </summary>
        private static string CreateETag(string language, long length, System.DateTime lastUpdatedUtc)
        {
            return $"\"{HashHelper.GetHashAsBase64String($"{language}\n{length}\n{lastUpdatedUtc.FormatIso8601()}")}\"";
        }
    }
    
    /// <summary>
    /// Immutable snapshot of one loaded translation file, with the metadata used for both cache
    /// checks and the ETag.
    /// </summary>
    public class TranslationCacheObject
    {
        public string Language { get; }
        public long Length { get; }
        public System.DateTime LastUpdatedUtc { get; }
        public FileContentResult Translation { get; }
        public string ETag { get; }

        public TranslationCacheObject(string language, long length, System.DateTime lastUpdatedUtc, FileContentResult translation, string etag)
        {
            Language = language;
            Length = length;
            LastUpdatedUtc = lastUpdatedUtc;
            Translation = translation;
            ETag = etag;
        }
    }
}
