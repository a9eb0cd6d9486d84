/*
 * Lets callers record a sync exchange without waiting on it or failing. The static constructor
 * reads the EnableSyncLog app setting once. When that setting parses as true, it builds one
 * template SyncLog scoped to the app domain's friendly name. Each AddLog overload stamps a new id
 * and the local time and hands the write to RunAsync. RunAsync runs the write on the thread pool
 * and reports success as a Task<bool>. With logging off, every call finishes at once with false.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.ServiceModel.Channels;
using CalroRel.CodeGeneration.Templates.Database.SyncLog;



namespace CustomSync.Utils
{
    public static class SyncLog
    {
        private static bool _enable;
        private static CalroRel.CodeGeneration.Templates.Database.SyncLog.SyncLog _syncLog;
        static SyncLog()
        {
            // A missing or non-boolean value such as "yes" or "1" leaves logging off. TryParse
            // accepts "true" in any letter case.
            if (!Boolean.TryParse(ConfigurationManager.AppSettings["EnableSyncLog"], out _enable))
            {
                _enable = false;
            }

            // _syncLog stays null when logging is off. RunAsync checks _enable first, so the
            // lambdas that dereference it never run in that case.
            if (_enable)
            {
                _syncLog = new CalroRel.CodeGeneration.Templates.Database.SyncLog.SyncLog(CurrentScope);
            }
        }

        public static Task<bool> AddLog(Guid scopeId, 
                                    bool isMobile, 
                                    string deviceId, 
                                    bool upload,
                                    Message message)
        {
            // message.ToString() runs inside the worker's try, so a failure there is caught and
            // yields false.
            return RunAsync(() => 
                _syncLog.AddLog(Guid.NewGuid(), 
                                scopeId,
                                DateTime.Now, 
                                isMobile, 
                                deviceId, 
                                upload, 
                                message.ToString()));
        }     

        public static Task<bool> AddLog(Guid scopeId, 
                                    bool isMobile, 
                                    string deviceId, 
                                    bool upload,
                                    String data)
        {
            return RunAsync(() => _syncLog.AddLog(Guid.NewGuid(),
                                                scopeId,
                                                DateTime.Now,
                                                isMobile,
                                                deviceId,
                                                upload,
                                                data));
        }
                            
        private static Task<bool> RunAsync(Action action)
        {
            if (!_enable)
            {
                return Task.FromResult(false);
            }
            return Task.Run(() => 
            {
                try
                {
                    action();
                }
                catch(Exception ex)
                {
                    // A failed write is only traced as a warning, so the returned task completes
                    // with false rather than faulting.
                    Trace.TraceWarning("Add Log failed: {0}", ex.ToString());
                    return false;
                }
                return true; 
            });
        }

        private static string CurrentScope
        {
            get
            {
                return AppDomain.CurrentDomain.FriendlyName;
            }
        }
    }
}
