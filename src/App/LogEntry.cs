using System;
namespace App {
	/// <summary>
	/// Holds one logged event about an item.
	/// </summary>
	internal sealed class LogEntry {
		internal long Eventid;
		internal long Tagid;
		internal long Dataid;
		internal string ItemPath;
		internal DateTime Time;
	}
}
