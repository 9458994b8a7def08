/*
 * Keeps a single log-processing object alive across scene loads and disposes its log handler when
 * the application quits. It also converts runtime stack frames into a serializable record.
 */
using UnityEngine;
using System.Diagnostics;
using System;


namespace XSystem.Log
{
	[Serializable()]
	public struct LogStackFrame
	{
		public string methodName;
		public string fileName;
		public int lineNo;

		public static LogStackFrame FromSystemStackFrame(StackFrame frame)
		{
			// Without debug symbols, the file name can be null and the line number 0.
			return new LogStackFrame
			{
				methodName = frame.GetMethod().Name,
				fileName = frame.GetFileName(),
				lineNo = frame.GetFileLineNumber()
			};
		}
	}

	public class XLogProcessor : MonoBehaviour 
	{
		static XLogProcessor mInstance = null;

		public static XLogProcessor GetInstance()
		{
			return mInstance;
		}

		void OnApplicationQuit ()
		{
			if (null != mLogHandler)
			{
				mLogHandler.Dispose();
			}
		}

		void Awake ()
		{
			// Any later copy destroys its own object and returns before creating a handler, so
			// only the first instance is kept.
			if (null != mInstance)
			{
				Destroy(gameObject);
				return;
			}

			mLogHandler = new XLogHandler();

			mInstance = this;
			DontDestroyOnLoad(gameObject);
		}

		XLogHandler mLogHandler;
	}

}
