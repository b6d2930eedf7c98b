/*
 * Caches screenshot documents by id in an LRU cache and refetches them when the caller's timestamp
 * differs from the cached one. Writes and deletes are serialized under one lock. UpdateDocument
 * refuses to replace an entry with one whose timestamp is not newer, so a stale fetch cannot
 * overwrite fresher data. DeleteDocumentsForUser drops every entry whose computed id belongs to
 * the given user.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.Screenshots
{
    public class ScreenshotsDatabaseCache
    {
        /// <summary>
        /// Guards only writes and removals; GetOrUpdateDocumentAsync reads the cache without it.
        /// </summary>
        private readonly object _updateLock = new object();

        private readonly LruCache<string, ScreenshotDocumentDto> _documentById =
            new LruCache<string, ScreenshotDocumentDto>(null, TimeSpan.FromHours(1));

        public async Task<ScreenshotDocumentDto> GetOrUpdateDocumentAsync(
            string documentId,
            DocumentTimestamp timestamp,
            Func<string, CancellationToken, Task<ScreenshotDocumentDto>> getDocumentFunc,
            CancellationToken cancellationToken)
        {
            var document = _documentById.GetValueOrDefault(documentId);

            // A null timestamp from the caller always forces a fetch, so the cached entry is never
            // trusted without a timestamp to compare.
            if (document == null || timestamp == null || document.Timestamp != timestamp.Timestamp)
            {
                document = await getDocumentFunc(documentId, cancellationToken).ConfigureAwait(false);

                // Goes through UpdateDocument, so if a newer version was stored meanwhile, the
                // cache keeps it even though this call returns the fetched document.
                if (document != null)
                {
                    UpdateDocument(documentId, document);
                }
                else if (_documentById.ContainsKey(documentId))
                {
                    DeleteDocument(documentId);
                }
            }

            return document;
        }

        public void UpdateDocument(string documentId, ScreenshotDocumentDto document)
        {
            lock (_updateLock)
            {
                var existingDocument = _documentById.GetValueOrDefault(documentId);
                // Compares timestamps as RandomSequence values. Equal timestamps also skip the
                // write, so re-storing the same version is a no-op.
                if (existingDocument != null &&
                    RandomSequence.Parse(existingDocument.Timestamp).IsEqualOrGreaterThan(RandomSequence.Parse(document.Timestamp)))
                {
                    return;
                }

                _documentById[documentId] = document;
            }
        }

        public void DeleteDocument(string documentId)
        {
            lock (_updateLock)
            {
                _documentById.Remove(documentId);
            }
        }

        public void DeleteDocumentsForUser(string userId)
        {
            lock (_updateLock)
            {
                // Keys are materialized with ToArray before removal so the cache is not modified
                // while its keys are being enumerated.
                var keysToDelete = _documentById
                    .GetKeys((key, document) => ScreenshotDocumentDto.GetUserIdFromComputedId(key) == userId)
                    .ToArray();

                foreach (var key in keysToDelete)
                {
                    _documentById.Remove(key);
                }
            }
        }
    }
}
