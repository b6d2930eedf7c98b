/*
 * Serves the translation JSON for the configured display language, with invoice texts merged in,
 * and caches it at three levels. GetFileTranslationAsync caches each raw language file and reloads
 * it only when its length or last write time changes. GetLanguageTranslationAsync layers a
 * non-default language over the default file. GetTranslationsAsync then adds the invoice
 * translations under an "invoicing." prefix. Each level's cache key is a hash built from the
 * hashes of the level below, so a change at any level rebuilds every level above it. All three
 * dictionaries are plain Dictionary instances that are only touched while _syncRoot is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Invoicing.Invoices;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Settings.General.CachedTranslation
{
    public class TranslationCache
    {
        /// <summary>
        /// Raw file bytes per language, paired with a hash of language, file length and last write
        /// time.
        /// </summary>
        private readonly Dictionary<string, (string FileHash, FileContentResult TranslationFile)> _cachedTranslationFiles;
        /// <summary>
        /// Per language, the default file merged with that language's file, keyed by a hash of both
        /// file hashes. The default language itself is never stored here.
        /// </summary>
        private readonly Dictionary<string, (string FileHash, FileContentResult TranslationFile)> _cachedLanguageTranslations;
        /// <summary>
        /// Final output per language: the language translation plus invoice entries, with the
        /// serialized file and its mapper, keyed by a hash combining the language and invoice
        /// hashes.
        /// </summary>
        private readonly Dictionary<string, (string Hash, (FileContentResult translationFile, ReadOnlyDictionary<string, string> mappedTranslatonFile))> _cachedTranslations;
        private readonly AsyncLock _syncRoot = new AsyncLock();
        /// <summary>
        /// Lazy, so the invoice translations are read from settings only when first needed;
        /// replacing the instance is how a refresh is signalled.
        /// </summary>
        private Lazy<(string Hash, ReadOnlyDictionary<string, string> Translations)> _invoiceTranslations;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly TranslationReader _translationReader;

        public TranslationCache(GlobalAppSettings globalAppSettings, TranslationReader translationReader)
        {
            _globalAppSettings = globalAppSettings;
            _translationReader = translationReader;
            // Deferred so the constructor does not read a settings snapshot.
            _invoiceTranslations = new Lazy<(string Hash, ReadOnlyDictionary<string, string> Translations)>(() =>
                BuildInvoiceTranslations(_globalAppSettings.GetSnapshot().GetInvoiceTranslations()));
            _cachedTranslationFiles = new Dictionary<string, (string FileHash, FileContentResult TranslationFile)>();
            _cachedLanguageTranslations = new Dictionary<string, (string FileHash, FileContentResult TranslationFile)>();
            _cachedTranslations = new Dictionary<string, (string Hash, (FileContentResult TranslationFile, ReadOnlyDictionary<string, string> MappedTranslatonFile))>();
        }

        public void Clear()
        {
            // Blocks synchronously on the async lock so no reader sees half-cleared dictionaries.
            // The next request reloads every file and re-reads invoice translations from a fresh
            // snapshot.
            using var _ = _syncRoot.LockAsync(CancellationToken.None).GetAwaiter().GetResult();
            _invoiceTranslations = new Lazy<(string Hash, ReadOnlyDictionary<string, string> Translations)>(() =>
                BuildInvoiceTranslations(_globalAppSettings.GetSnapshot().GetInvoiceTranslations()));
            _cachedTranslationFiles.Clear();
            _cachedLanguageTranslations.Clear();
            _cachedTranslations.Clear();
        }

        public void RefreshInvoiceTranslations(InvoiceTranslations translations)
        {
            // Only the Lazy is swapped; the cached entries stay. The next GetTranslationsAsync
            // computes a new invoice hash, which no longer matches the stored combined hash, so
            // the final output is rebuilt.
            _invoiceTranslations = new Lazy<(string Hash, ReadOnlyDictionary<string, string> Translations)>(() => 
                BuildInvoiceTranslations(translations));
        }

        public async Task<TranslationCacheObject> GetAsync(CancellationToken cancellationToken)
        {
            var (hash, (translationFile, _)) = await GetTranslationsAsync(cancellationToken).ConfigureAwait(false);
            // The hash is returned inside double quotes, e.g. abc becomes "abc".
            return new TranslationCacheObject($"\"{hash}\"", translationFile);
        }

        public async Task<ReadOnlyDictionary<string, string>> GetTranslationMapperAsync(CancellationToken cancellationToken)
        {
            var (_, (_, mappedTranslations)) = await GetTranslationsAsync(cancellationToken).ConfigureAwait(false);
            return mappedTranslations;
        }

        public async Task<TranslationCacheObject> GetWithoutInvoiceTranslationsAsync(CancellationToken cancellationToken)
        {
            // Takes the lock because GetLanguageTranslationAsync reads and writes the shared
            // dictionaries without locking on its own.
            using (await _syncRoot.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                var globalSettingsSnapshot = _globalAppSettings.GetSnapshot();
                var language = globalSettingsSnapshot.GetDisplayLanguage();
                var definition = await GetLanguageTranslationAsync(language, cancellationToken).ConfigureAwait(false);
                return new TranslationCacheObject($"\"{definition.FileHash}\"", definition.TranslationFile);
            }
        }
        /// <summary>
        /// Joins the two hashes with a newline before hashing, e.g. "abc" and "def" hash the text
        /// "abc\ndef", so either input changing changes the result.
        /// </summary>
        private static string Hash(string translationHash, string invoiceTranslationHash) => string.Join("\n", translationHash, invoiceTranslationHash).GetHashAsBase64String();
        private async Task<(string hash, (FileContentResult translationFile, ReadOnlyDictionary<string, string> mappedTranslatonFile))> GetTranslationsAsync(CancellationToken cancellationToken)
        {
            using (await _syncRoot.LockAsync(cancellationToken).ConfigureAwait(false))
            {
                var globalSettingsSnapshot = _globalAppSettings.GetSnapshot();
                var language = globalSettingsSnapshot.GetDisplayLanguage();
                var definition = await GetLanguageTranslationAsync(language, cancellationToken).ConfigureAwait(false);
                // Reading Value here, under the lock, is the point where a pending Lazy actually
                // builds the invoice translations.
                var (hash, invoiceTranslations) = _invoiceTranslations.Value;
                var combinedHash = Hash(definition.FileHash, hash);

                // A missing language yields the default tuple with a null Hash, which fails this
                // comparison and falls through to a rebuild.
                if (_cachedTranslations.GetValueOrDefault(language).Hash == combinedHash)
                    return (combinedHash, _cachedTranslations.GetValueOrDefault(language).Item2);

                var settings = new DynamicSettings(Encoding.UTF8.GetString(definition.TranslationFile.FileContents));
                // Starts from empty settings so that only the invoice entries are collected here.
                var customSettings = new DynamicSettings(string.Empty);

                foreach (var translation in invoiceTranslations)
                    customSettings = customSettings.Update("invoicing." + translation.Key, translation.Value);

                // The invoice entries are serialized and merged into the language settings, and
                // the mapper below is taken from the merged result.
                settings = settings.Merge(customSettings.Serialize());
                return _cachedTranslations[language] =
                (combinedHash,
                 (new FileContentResult(Encoding.UTF8.GetBytes(settings.Serialize()), "application/json"),
                  settings.GetTranslationMapper()));
            }
        }

        /// <summary>
        /// Must be called with _syncRoot held. The default file is loaded first in every case,
        /// because the combined hash for another language depends on it.
        /// </summary>
        private async Task<(string FileHash, FileContentResult TranslationFile)> GetLanguageTranslationAsync(string language, CancellationToken cancellationToken)
        {
            var defaultTranslation = await GetFileTranslationAsync(_translationReader.DefaultTranslationLanguage, cancellationToken).ConfigureAwait(false);
            if (language == _translationReader.DefaultTranslationLanguage)
                return defaultTranslation;

            var definition = await GetFileTranslationAsync(language, cancellationToken).ConfigureAwait(false);
            // Editing either the default file or this language's file changes this key and forces
            // a re-merge.
            var combinedHash = Hash(defaultTranslation.FileHash, definition.FileHash);
            var currentTranslation = _cachedLanguageTranslations.GetValueOrDefault(language);

            if (currentTranslation.FileHash == combinedHash)
                return currentTranslation;

            var defaultSettings = new DynamicSettings(Encoding.UTF8.GetString(defaultTranslation.TranslationFile.FileContents));
            // Merge is applied to the default settings with the language file's text, so the
            // result starts from the default translation.
            var languageSettings = defaultSettings.Merge(Encoding.UTF8.GetString(definition.TranslationFile.FileContents));
            return _cachedLanguageTranslations[language] =
                (combinedHash, new FileContentResult(Encoding.UTF8.GetBytes(languageSettings.Serialize()), "application/json"));
        }

        private async Task<(string FileHash, FileContentResult TranslationFile)> GetFileTranslationAsync(string language, CancellationToken cancellationToken)
        {
            var translationPath = _translationReader.GetTranslationPath(language);
            var translationFileInfo = new FileInfo(translationPath);
            // Uses file metadata rather than content, so an unchanged length and timestamp skip
            // the disk read entirely.
            var hash = Hash(language, translationFileInfo.Length, translationFileInfo.LastWriteTimeUtc);
            var content = _cachedTranslationFiles.GetValueOrDefault(language);

            if (content.FileHash == hash)
                return _cachedTranslationFiles.GetValueOrDefault(language);

            var fileBytes = await File.ReadAllBytesAsync(translationPath, cancellationToken).ConfigureAwait(false);
            return _cachedTranslationFiles[language] = (hash, new FileContentResult(fileBytes, "application/json"));
        }

        private static string Hash(string language, long length, DateTime lastWriteTimeUtc) => string.Join("\n", language, length.ToString(), SharedDateTimeHelper.FormatIso8601(lastWriteTimeUtc)).GetHashAsBase64String();

        private static (string Hash, ReadOnlyDictionary<string, string> Translations) BuildInvoiceTranslations(InvoiceTranslations translations)
        {
            var processedTranslations = GetInvoiceTranslations(translations);
            // Each entry appends "\n" + key + ";" + value, e.g. {title: "Invoice"} hashes
            // "\ntitle;Invoice". The hash therefore depends on the order in which the dictionary
            // enumerates its entries.
            return (processedTranslations.Aggregate(string.Empty, (f, c) => f + "\n" + c.Key + ";" + c.Value).GetHashAsBase64String(), processedTranslations);
        }

        private static ReadOnlyDictionary<string, string> GetInvoiceTranslations(InvoiceTranslations translations) =>
            new ReadOnlyDictionary<string, string>(EnumerateInvoiceTranslations(translations));

        private static IEnumerable<KeyValuePair<string, string>> EnumerateInvoiceTranslations(InvoiceTranslations translations)
        {
            // A null settings object gives an empty dictionary, which still gets a hash of the
            // empty string.
            if (translations is null)
                yield break;

            var properties = translations.GetType().GetProperties();
            foreach (PropertyInfo prop in properties)
            {
                // Every public property becomes a camel-cased key; a property whose value is not a
                // string gets a null value.
                yield return new KeyValuePair<string, string>(prop.Name.ToCamelCase(), prop.GetValue(translations) as string);
            }
        }
    }
}
