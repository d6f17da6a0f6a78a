// Stand-in for the Unity engine (UnityEngine.WWW): no network; a file:// URL is read from disk, any other request ends with an error.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		private readonly string m_url;
		private readonly string m_error;
		private readonly byte[] m_bytes;

		public WWW(string url)
		{
			m_url = url;
			m_bytes = new byte[0];
			Uri uri;
			if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile)
			{
				try
				{
					m_bytes = File.ReadAllBytes(uri.LocalPath);
				}
				catch (Exception e)
				{
					m_error = "Couldn't open file " + uri.LocalPath + ": " + e.Message;
				}
			}
			else
				m_error = "Cannot connect to destination host";
		}

		public string url { get { return m_url; } }
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string error { get { return m_error; } }
		public byte[] bytes { get { return m_bytes; } }
		public string text { get { return Encoding.UTF8.GetString(m_bytes); } }

		public override bool keepWaiting { get { return !isDone; } }

		public void Dispose() { }

		// URL-encodes as Unity does: UTF-8, spaces as '+', lower-case hex escapes.
		public static string EscapeURL(string s)
		{
			return System.Web.HttpUtility.UrlEncode(s, Encoding.UTF8);
		}
	}
}
