/*
 * Serializable log record holding a time, a message text and its stack frames.
 */
using System;

namespace XSystem.Log
{
    [Serializable]
    public struct LogEntry
    {
        public DateTime logTime;
        public string message;
        public LogStackFrame[] stackTrace;
    }
}
