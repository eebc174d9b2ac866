// Stand-in for UnityEngine.Application: the data folder set by the host, the language of the process's culture, Quit, OpenURL prints the address.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		static string m_DataPath = Path.Combine(Directory.GetCurrentDirectory(), "Assets");
		static bool quitting;
		static bool quitCancelled;

		public static string dataPath
		{
			get { return m_DataPath; }
		}

		// The machine's UI language (LANG sets it); Unknown for one this stand-in does not name
		public static SystemLanguage systemLanguage
		{
			get
			{
				switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
				{
				case "en":
					return SystemLanguage.English;
				case "pt":
					return SystemLanguage.Portuguese;
				default:
					return SystemLanguage.Unknown;
				}
			}
		}

		public static int targetFrameRate { get; set; } = -1;

		public static void SetDataPath(string path)
		{
			m_DataPath = Path.GetFullPath(path).TrimEnd('/', '\\').Replace('\\', '/');
		}

		public static void Quit()
		{
			if (quitting)
				return;
			quitting = true;
			quitCancelled = false;
			try
			{
				EngineLoop.SendApplicationQuit();
			}
			finally
			{
				quitting = false;
			}
			if (!quitCancelled)
				EngineLoop.QuitRequested = true;
		}

		public static void CancelQuit()
		{
			quitCancelled = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		internal static void Clear()
		{
			quitting = false;
			quitCancelled = false;
			targetFrameRate = -1;
		}
	}
}
