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

		// Whether the event's tag makes it a reminder event; CheckTagEvents moves the item on to
		// the tag's next tag for these and removes the tag for the others.
		internal bool Reminderyn {
			get { throw new System.NotImplementedException("TODO"); }
		}

		// Whether the reminder is to be shown in the reminders list (CheckTagEvents).
		internal bool IsReminderOn {
			get { throw new System.NotImplementedException("TODO"); }
		}
	}
}
