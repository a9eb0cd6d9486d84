/*
 * Tests CustomSync.Utils.SyncLog.AddLog by catching what it writes through
 * System.Diagnostics.Trace. The tests cover both the Message overload and the string overload, a
 * null message that should fail, and a configuration that lacks the logging setting. Trace adds a
 * listener to the global Trace.Listeners for a single call, waits for the task's bool result, and
 * then returns the lines it caught. The missing-setting case runs in a separate AppDomain, because
 * that domain can load its own configuration file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ServiceModel.Channels;
using Xunit;

namespace CalroRel.Tests
{
    public class SyncLogTests
    {
        /// <summary>
        /// Only WriteLine is recorded, so assertions see only whole lines. The lock guards the list
        /// in case tracing arrives from another thread.
        /// </summary>
        class Listener : TraceListener
        {
            public readonly List<string> Lines = new List<string>();

            public override void Write(string message) { }

            public override void WriteLine(string message)
            {
                lock (Lines)
                    Lines.Add(message);
            }
        }

        /// <summary>
        /// The action calls .Result, so AddLog has finished before the listener is removed. Removal
        /// sits in finally so that a failed assertion does not leave the listener attached for
        /// later tests.
        /// </summary>
        static List<string> Trace(Func<bool> action, bool expected)
        {
            var listener = new Listener();
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                Assert.Equal(expected, action());
            }
            finally
            {
                System.Diagnostics.Trace.Listeners.Remove(listener);
            }
            return listener.Lines;
        }

        [Fact]
        public void AddLogOfAMessageLogsItsDeviceAndData()
        {
            // The body "order 42" is serialized into the message, and the test expects that text
            // in the same logged line as the device name.
            Message message = Message.CreateMessage(MessageVersion.Default, "urn:sync", "order 42");

            List<string> lines = Trace(() => CustomSync.Utils.SyncLog.AddLog(Guid.NewGuid(), true, "device-m1", true, message).Result, true);

            Assert.Contains(lines, l => l.Contains("device-m1") && l.Contains("order 42"));
        }

        [Fact]
        public void AddLogOfDataLogsItsDeviceAndData()
        {
            List<string> lines = Trace(() => CustomSync.Utils.SyncLog.AddLog(Guid.NewGuid(), false, "device-s1", false, "<rows count=\"3\"/>").Result, true);

            Assert.Contains(lines, l => l.Contains("device-s1") && l.Contains("<rows count=\"3\"/>"));
        }

        [Fact]
        public void AddLogThatFailsWarnsAndEndsFalse()
        {
            // The cast picks the Message overload for a null argument. AddLog is expected to trace
            // a line containing "Add Log failed" and to end with false instead of throwing.
            List<string> lines = Trace(() => CustomSync.Utils.SyncLog.AddLog(Guid.NewGuid(), true, "device-f1", true, (Message)null).Result, false);

            Assert.Contains(lines, l => l.Contains("Add Log failed"));
        }

        [Fact]
        public void AddLogEndsFalseWhenTheSettingIsMissing()
        {
            // An empty configuration element gives the new domain no appSettings entries at all.
            string config = Path.GetTempFileName();
            File.WriteAllText(config, "<configuration />");
            // The new domain reads settings from the given ConfigurationFile. SyncLog's static
            // state there is separate from the static state of this domain. Sharing the
            // BaseDirectory lets the domain load the same assemblies.
            AppDomain domain = AppDomain.CreateDomain("no sync log", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config
            });
            try
            {
                // DoCallBack runs the static method inside the other domain. The bool comes back
                // through SetData and GetData, because the domains share no objects.
                domain.DoCallBack(AddLogInDomain);
                Assert.Equal(false, domain.GetData("result"));
            }
            finally
            {
                // Unloading comes before deleting the file, and both sit in finally so they happen
                // even when the assertion fails.
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        static void AddLogInDomain()
        {
            AppDomain.CurrentDomain.SetData("result", CustomSync.Utils.SyncLog.AddLog(Guid.NewGuid(), true, "device-o1", true, "data").Result);
        }
    }
}
