using Microsoft.Extensions.Logging;
using System;
using System.Linq;

namespace DordaTec.Common
{
	/// <summary>
	/// Writes one line per call to standard error: UTC time, level, category, the numbers given and
	/// the message or the exception. It reads no configuration, since configuration loading itself
	/// logs.
	/// </summary>
	public static class Logger
	{
		public static void Log<T>(string message, LogLevel level) => Write(level, typeof(T).Name, message);

		public static void Log<T>(string message, LogLevel level, int errorNumber) => Write(level, typeof(T).Name, message, errorNumber);

		/// <summary>
		/// The flag is taken as the callers give it and does not change the line.
		/// </summary>
		public static void Log<T>(Exception exception, int errorNumber, int resourceID, bool notify) => Write(LogLevel.Error, typeof(T).Name, exception.ToString(), errorNumber, resourceID);

		public static void ExceptionLog<T>(Exception exception) => Write(LogLevel.Error, typeof(T).Name, exception.ToString());

		public static void ExceptionLog<T>(Exception exception, int errorNumber) => Write(LogLevel.Error, typeof(T).Name, exception.ToString(), errorNumber);

		public static void ExceptionLog<T>(Exception exception, int errorNumber, int resourceID, bool notify) => Log<T>(exception, errorNumber, resourceID, notify);

		public static void ExceptionLog(Exception exception) => Write(LogLevel.Error, exception.TargetSite?.DeclaringType?.Name, exception.ToString());

		private static void Write(LogLevel level, string category, string text, params int[] numbers)
		{
			string codes = numbers.Length > 0 ? " [" + string.Join(",", numbers.Select(n => n.ToString())) + "]" : "";
			Console.Error.WriteLine($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss.fff} {level} {category}{codes} {text}");
		}
	}
}
