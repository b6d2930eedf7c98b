/*
 * Registers the LegacyTimelineDto document mapping with the document database once. A flag that is
 * checked and set under a lock keeps concurrent or repeated calls from configuring it twice.
 */
namespace Oblatix.CyveTor.Server.Timelines.Legacy
{
	using Oblatix.CyveTor.Shared.DocumentDb;

	public class LegacyTimelineDocumentDatabaseConfigurator
	{
		private readonly DocumentDatabase _documentDatabase;
		private bool _isConfigured;
		private readonly object _syncRoot = new object();

		public LegacyTimelineDocumentDatabaseConfigurator(DocumentDatabase documentDatabase)
		{
			_documentDatabase = documentDatabase;
		}

		public void EnsureConfigured()
		{
			lock (_syncRoot)
			{
				if (_isConfigured == true)
				{
					return;
				}

				_documentDatabase.Configure<LegacyTimelineDto>(
					DocumentConfiguration.Create<LegacyTimelineDto>()
						.SetDocumentType("LegacyTimeline")
						.SetId(t => t.TimelineKey, false)
						.DisableSequence()
						.SetKey(t => t.LegacyTimelineId, false));
				// This is set only after Configure returns, so a call that throws leaves the next
				// call to retry.
				_isConfigured = true;
			}
		}
	}
}
