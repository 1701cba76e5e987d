/*
 * Nested types of the main window that describe shell "new file" entries, rank access statistics
 * and hold watched directories. ShellNew derives its display text from its extension.
 * FrequencyComparer scores each statistics entry against the window's maximum frequency and latest
 * access time. CollectionDescriptor flags entries whose display names clash and builds its own
 * label. DirInfo pairs a path with a flag for including subdirectories and defines equality on
 * those two fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;

namespace CyteNo
{
	/// <summary>
	/// Main Desk and Archives Window.
	/// </summary>
	public sealed partial class MainWindow : Form
	{
		#region Shell New stuff
		[Serializable]
		public sealed class ShellNew
		{
			public string Text { get { return IconsCollection.GetFileTypeName(Extension); } }
			public string Command;
			public string Extension;
			public ShellNewType Type;

			public string NewInstruction;
			public byte[] BNewInstruction;
		}
		#endregion

		/// <summary>
		/// Comparison class to sort statistics by frequency of accesses.
		/// </summary>
		private sealed class FrequencyComparer : System.Collections.IComparer
		{
			public int Compare(object o1, object o2)
			{
				statistics s1 = (statistics)o1;
				statistics s2 = (statistics)o2;
				
				// The window's latest access time becomes the reference age; adding 1 keeps both
				// this value and the per-entry age above zero.
				double timediff = (DateTime.Now - Commns.MW.MaxLastAccess).TotalDays+1;

				// The score is the squared frequency ratio times the recency ratio raised to 1.5.
				// For example, a frequency ratio of 0.5, a reference age of 1 and an entry age of
				// 4 give 0.25 × 0.125 = 0.03125.
				double x1 = Math.Pow((s1.Frequency.Value / Commns.MW.MaxFrequency),2)
					* Math.Pow((timediff
					/
					((DateTime.Now - s1.LastEventTime.Value).TotalDays + 1)
					),1.5);

				double x2 = Math.Pow((s2.Frequency.Value / Commns.MW.MaxFrequency),2)
					* Math.Pow((timediff
					/
					((DateTime.Now - s2.LastEventTime.Value).TotalDays + 1)
					),1.5);

				
				// Sorting is ascending by score, so higher-scoring entries come later.
				if (x1 > x2) { return 1; }
				if (x2 > x1) { return -1; }
				return 0;
			}
		}

		#region CollectionDescriptor
		public sealed partial class CollectionDescriptor
		{
			internal void MarkDuplicateDirectories()
			{
				if (collection == null) return;
				// This is a pairwise scan that does nothing for fewer than two entries. An entry
				// already flagged is skipped as the outer item, but it can still be compared as
				// the inner one.
				for (int i=0; i<collection.Count-1; i++)
				{
					if (!collection[i].IndicateParentDirectory)
						for (int j=i+1; j<collection.Count; j++)
						{
							if (string.Equals(Commns.DirectoryDisplayName(collection[i].Directory),Commns.DirectoryDisplayName(collection[j].Directory),StringComparison.OrdinalIgnoreCase))
							{
								// Both entries of a pair with the same display name (ignoring
								// case) are flagged, so each can show its parent directory.
								collection[i].IndicateParentDirectory=collection[j].IndicateParentDirectory=true;
							}
						}
				}
			}

			public override string ToString()
			{
				string x = Name;
				// A single entry that excludes directories gets the files suffix and returns
				// early, so the look-through suffix is not added.
				if (collection!=null)
					if (Collection.Count==1 && !Collection[0].IncludeDirectories)
					{
						x+=" " + App.UiStrings.Files;
						return x;
					}
				if (LookingThrough)
				{
					x+=" " + App.UiStrings.LookThrough;
				}
				return x;
			}

			private bool MatchesDefaultPath(DirInfo di)
			{
				return string.Equals(di.Directory,defaultpath,StringComparison.OrdinalIgnoreCase);
			}
		}
		#endregion

		#region DirInfo
		public sealed class DirInfo
		{
			public string Directory;
			internal bool IndicateParentDirectory;
			public bool IncludeDirectories;
			public string DefaultArchive;

			public DirInfo(System.IO.DirectoryInfo directory, bool IncludeDirectories) 
			{
				Directory = directory.FullName;
				this.IncludeDirectories=IncludeDirectories;
				DefaultArchive = "";
			}

			/// <summary>
			/// Leaves Directory and DefaultArchive null.
			/// </summary>
			public DirInfo()
			{
			}

			public DirInfo(string directory,bool IncludeDirectories)
			{
				Directory = directory;
				this.IncludeDirectories=IncludeDirectories;
				DefaultArchive = "";
			}

			public bool Equals(DirInfo other)
			{
				if (ReferenceEquals(this, other)) return true;

				if (ReferenceEquals(this, null) || ReferenceEquals(other, null)) return false;

				return Directory == other.Directory && 
						IncludeDirectories == other.IncludeDirectories;
			}

			public override bool Equals(object obj)
			{
				return obj is DirInfo && Equals((DirInfo)obj);
			}

			public override int GetHashCode()
			{
				return this.Directory.GetHashCode() * this.IncludeDirectories.GetHashCode();
			}

			public static bool operator !=(DirInfo sd1, DirInfo sd2)
			{
				return !(sd1==sd2);
			}
			

			public static bool operator ==(DirInfo sd1, DirInfo sd2)
			{
				if (ReferenceEquals(sd1, sd2)) return true;

				if (ReferenceEquals(sd1, null) || ReferenceEquals(sd2, null)) return false;

				// Paths compare with ordinal rules that ignore case.
				if (string.Equals(sd1.Directory,sd2.Directory,StringComparison.OrdinalIgnoreCase)
					&& sd1.IncludeDirectories == sd2.IncludeDirectories) return true;
					return false;
			}
			
		}
		#endregion
	}
}
