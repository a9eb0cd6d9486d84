/*
 * Writes each sync log entry as one informational System.Diagnostics.Trace message, adding the
 * scope given at construction to every entry.
 */
using System;
using System.Diagnostics;

namespace CalroRel.CodeGeneration.Templates.Database.SyncLog
{
    /// <summary>Records the sync log entries of one scope through System.Diagnostics.Trace.</summary>
    public class SyncLog
    {
        private readonly string scope;

        public SyncLog(string scope)
        {
            this.scope = scope;
        }

        public void AddLog(Guid id, Guid scopeId, DateTime date, bool isMobile, string deviceId, bool upload, string data)
        {
            // The {3:o} format gives a round-trip ISO 8601 timestamp, and the data text is written
            // whole.
            Trace.TraceInformation("Sync log {0}: scope {1}, scope id {2}, date {3:o}, mobile {4}, device {5}, upload {6}, data {7}",
                id, scope, scopeId, date, isMobile, deviceId, upload, data);
        }
    }
}
