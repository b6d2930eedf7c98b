/*
 * Registers the document types for tag combination lists with the document database exactly once
 * per configurator instance. The lock plus the flag make repeated or concurrent EnsureConfigured
 * calls cheap and prevent double registration.
 */
using Oblatix.CyveTor.Shared.DocumentDb;

namespace Oblatix.CyveTor.Server.TagCombinationLists
{
    public class TagCombinationListDocumentDbConfigurator
    {
        private readonly DocumentDatabase _documentDatabase;
        private readonly object _syncRoot = new object();
        /// <summary>
        /// Set only after both Configure calls return, so if one throws, the next call retries the
        /// whole configuration.
        /// </summary>
        private bool _isConfigured;
        
        public TagCombinationListDocumentDbConfigurator(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;
        }
        
        public void EnsureConfigured()
        {
            lock (_syncRoot)
            {
                if (_isConfigured)
                    return;

                _documentDatabase.Configure(DocumentConfiguration
                    .Create<TagCombinationListSourceSettingsDto>()
                    .SetDocumentType("TagCombinationListSourceSettings"));

                // UpdatedUtcTime is left out of the serialized body and filled in from the
                // document metadata instead. The stored metadata therefore stays the only source
                // of that time.
                _documentDatabase.Configure(DocumentConfiguration
                    .Create<TagCombinationListDto>()
                    .SetDocumentType("TagCombinationList")
                    .DoNotSerialize(x => x.UpdatedUtcTime)
                    .SetUpdateDocumentMetadata((dto, documentMetadata) =>
                    {
                        dto.UpdatedUtcTime = documentMetadata.UpdatedUtcTime;
                        return dto;
                    }));

                _isConfigured = true;
            }
        }
    }
}
