/*
 * Logs an exception as one Trace error line, tagged with its solution and endpoint.
 */
using System;
using System.Diagnostics;

namespace Common
{
    public static class Solution
    {
        public static void LogException(string solution, string endpoint, Exception ex)
        {
            Trace.TraceError("Solution {0}, endpoint {1}: {2}", solution, endpoint, ex);
        }
    }
}
