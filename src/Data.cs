using System;
using System.Collections.Generic;
using Toolkit;
using Toolkit.Updater.Data;

namespace ふせん
{
	/// <summary>
	/// The notes' places, the running window's handle and the last update, saved beside the exe.
	/// </summary>
	public class Data : Serializable
	{
		public long WindowHandle;
		public List<TagData> TagDataList = new List<TagData>();
		public UpdateRecord UpdateRecord = new UpdateRecord();

		public void Serialize()
		{
			base.Serialize(".dat");
		}

		public static Data Deserialize()
		{
			try
			{
				return Deserialize<Data>(".dat");
			}
			catch
			{
				return new Data();
			}
		}
	}
}
