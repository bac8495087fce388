// Stands in for the author's library Toolkit, which is not to be had: written from its callers.
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Toolkit
{
	/// <summary>
	/// Saves a settings object as XML in a file beside the exe, named after it with the given
	/// extension.
	/// </summary>
	public class Serializable
	{
		protected void Serialize(string ext)
		{
			using (FileStream stream = File.Create(GetPath(ext)))
			{
				new XmlSerializer(GetType()).Serialize(stream, this);
			}
		}

		/// <summary>
		/// Throws when the file is missing or unreadable.
		/// </summary>
		protected static T Deserialize<T>(string ext)
		{
			using (FileStream stream = File.OpenRead(GetPath(ext)))
			{
				return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
			}
		}

		private static string GetPath(string ext)
		{
			return Path.ChangeExtension(Application.ExecutablePath, ext);
		}
	}
}
