using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace XSystem.Log
{
	/// <summary>
	/// Records every log message with its time and call stack from creation on. Dispose stops
	/// recording and appends the records to XLog.txt in the persistent data folder.
	/// </summary>
	public class XLogHandler : IDisposable
	{
		private List<LogEntry> mEntries = new List<LogEntry>();

		public XLogHandler()
		{
			Application.logMessageReceived += HandleLog;
		}

		private void HandleLog(string condition, string stackTrace, LogType type)
		{
			// This handler's own frame is left out.
			StackFrame[] frames = new StackTrace(1, true).GetFrames();
			LogStackFrame[] logFrames = new LogStackFrame[frames.Length];
			for (int i = 0; i < frames.Length; i++)
			{
				logFrames[i] = LogStackFrame.FromSystemStackFrame(frames[i]);
			}
			mEntries.Add(new LogEntry { logTime = DateTime.Now, message = string.Format("{0}: {1}", type, condition), stackTrace = logFrames });
		}

		public void Dispose()
		{
			Application.logMessageReceived -= HandleLog;
			using (StreamWriter writer = File.AppendText(Path.Combine(Application.persistentDataPath, "XLog.txt")))
			{
				for (int i = 0; i < mEntries.Count; i++)
				{
					writer.WriteLine("{0:o} {1}", mEntries[i].logTime, mEntries[i].message);
					for (int j = 0; j < mEntries[i].stackTrace.Length; j++)
					{
						LogStackFrame frame = mEntries[i].stackTrace[j];
						writer.WriteLine("\tat {0} ({1}:{2})", frame.methodName, frame.fileName, frame.lineNo);
					}
				}
			}
			mEntries.Clear();
		}
	}
}
