using System;
using System.Linq;
using CyteNo;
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

		/// <summary>
		/// Whether the event keeps its tag: the tag reminds, or switches the item to its next tag
		/// when the event comes. CheckTagEvents moves these items on to the tag's next tag and
		/// removes the tag of the others (the tags that remove themselves).
		/// </summary>
		internal bool Reminderyn {
			get {
				TagRecord tag = Tag;
				return tag != null && (tag.reminder == true || tag.nexttagid > 0 && tag.autotagonevent == true);
			}
		}

		/// <summary>
		/// Whether the event's tag reminds, so that the event is shown in the reminders list.
		/// </summary>
		internal bool IsReminderOn {
			get {
				TagRecord tag = Tag;
				return tag != null && tag.reminder == true;
			}
		}

		// The tag of the event among Commns.Tags, null when it is gone; read under TagsLocker.
		private TagRecord Tag {
			get {
				Tuple<TagRecord, int> tag = Commns.Tags.FirstOrDefault(t => t.Item1.id == Tagid);
				return tag == null ? null : tag.Item1;
			}
		}
	}
}
