/*
 * Supplies the program's user-visible text by numeric id. Each static field holds the string that
 * StringLookup.Get returns for its id, fetched once when the class is initialized. The helper
 * methods and the one property call Get on every use, placing a caller's value between a looked-up
 * prefix and suffix. BuildFileListText is the only member with branching: it shortens a file list
 * to a short name text, picks one of eight phrase ids from two flags and the list size, and joins
 * the three parts with a destination. The fields share no state beyond their own values, and
 * nothing here depends on call order.
 */
using System;
using System.Linq;

namespace App {

    /// <summary>
    /// Static, so there is no instance state. All field initializers run together as the one type
    /// initializer, so if Get throws for any id, the class fails to initialize as a whole. Every
    /// later access to any of its members then throws TypeInitializationException, not just access
    /// to the field whose id failed.
    /// </summary>
    internal static class UiStrings {

        /// <summary>
        /// Fields like this one are read only once. If Get would later return different text for
        /// the same id, the field keeps the first value, while the methods below pick up the new
        /// text on each call.
        /// </summary>
        internal static readonly string Error = StringLookup.Get (6291);

        /// <summary>
        /// Through most of the class, ids rise in declaration order; the few fields out of step are
        /// noted where they occur. Apart from those, each field has its own id, so changing an
        /// entry in the lookup table affects only the field that names it.
        /// </summary>
        internal static readonly string General = StringLookup.Get (6302);
        internal static readonly string Images = StringLookup.Get (6317);
        internal static readonly string Music = StringLookup.Get (6330);
        internal static readonly string Videos = StringLookup.Get (6341);
        /// <summary>
        /// A member named System shadows the System namespace inside this class wherever an
        /// expression starts with System, because simple-name lookup finds the field first. That is
        /// why the method bodies below write global::System for Path, Enumerable and String. Type
        /// names such as the parameter type of BuildFileListText are unaffected, since that lookup
        /// considers only types and namespaces.
        /// </summary>
        internal static readonly string System = StringLookup.Get (6354);
        internal static readonly string Compressed = StringLookup.Get (6367);
        internal static readonly string Applications = StringLookup.Get (6388);

        internal static readonly string Folders = StringLookup.Get (6413);
        internal static readonly string WrongCharacthersInItemName = StringLookup.Get (6428);

        /// <summary>
        /// Like the other fields, this holds only the looked-up text; any counts or names that go
        /// with it are added by the code that shows it.
        /// </summary>
        internal static readonly string DotsRemoved = StringLookup.Get (6568);

        internal static readonly string NameCannotBeEmpty = StringLookup.Get (6748);
        internal static readonly string FolderContainsOnlyDots = StringLookup.Get (6805);
        internal static readonly string Copy = StringLookup.Get (6912);
        internal static readonly string Cut = StringLookup.Get (6921);
        internal static readonly string Paste = StringLookup.Get (6928);
        internal static readonly string Into = StringLookup.Get (6939);
        internal static readonly string From = StringLookup.Get (6948);
        internal static readonly string SpoofingDetected = StringLookup.Get (6957);
        /// <summary>
        /// Builds prefix, number, suffix by plain concatenation, so the int is formatted with the
        /// current culture and no grouping separators. For example, count 3 gives Get(5265) + "3" +
        /// Get(5368). Zero and negative values are inserted unchanged, so a count of -1 prints with
        /// a minus sign.
        /// </summary>
        internal static string FormatCountMessage (int count) {
            return StringLookup.Get (5265) + count + StringLookup.Get (5368);
        }
        /// <summary>
        /// String concatenation treats a null value as empty, so WrapValue(null) returns just the
        /// prefix followed by the suffix instead of throwing. The value is inserted as given,
        /// without trimming or escaping.
        /// </summary>
        internal static string WrapValue (string value) {
            return StringLookup.Get (5391) + value + StringLookup.Get (5420);
        }
        /// <summary>
        /// This is a property rather than a readonly field, so the archive name is read again on
        /// every use. A renamed archive therefore shows up at once. It reads
        /// CyteNo.Commns.MW.Archive.Name each time, so that chain has to be in place before
        /// the first call.
        /// </summary>
        internal static string SelectFolderFromArchive {
            get {
                // Concatenation turns a null Name into an empty string, so the result is then just
                // the Get(5467) prefix.
                return (StringLookup.Get (5467) + CyteNo.Commns.MW.Archive.Name);
            }
        }
        /// <summary>
        /// Produces three parts joined by the Get(197) separator. The first part is a short name
        /// text for the list, the second is a phrase chosen from the two flags and whether there is
        /// more than one file, and the third is destination as given. The list is only read, never
        /// changed. With both defaults (firstMode true, secondMode false), a one-file call picks
        /// phrase 5549 and a multi-file call picks 5540.
        /// </summary>
        internal static string BuildFileListText (System.Collections.Generic.List<string> files, string destination, bool firstMode = true, bool secondMode = false) {
            string lr;
            string e;
            // Requires at least one entry: files[0] on an empty List throws
            // ArgumentOutOfRangeException, and a null list throws NullReferenceException here.
            // Path.GetFileName keeps only the part after the last directory separator. For
            // example, "C:\a\report.txt" becomes "report.txt", and a path ending in a separator
            // gives an empty name.
            e = global::System.IO.Path.GetFileName(files [0]);
            // Lists of one file use only the first name. Longer lists append Get(5506) plus more
            // text, chosen by whether there are exactly two files or more than two.
            if (global::System.Linq.Enumerable.Count (files) > 1) {
                if (global::System.Linq.Enumerable.Count (files) > 2) {
                    // For three or more files, the remaining files are shown only as a count. For
                    // example, four files give name0 + Get(5506) + "3" + Get(5517), since Count
                    // minus one is 3. Only the first file's name appears.
                    e += StringLookup.Get (5506) + (global::System.Linq.Enumerable.Count (files) - 1) + StringLookup.Get (5517);
                } else {
                    // For exactly two files, both names appear. For example, {"C:\a\x.txt",
                    // "D:\y.txt"} gives "x.txt" + Get(5506) + "y.txt".
                    e += StringLookup.Get (5506) + global::System.IO.Path.GetFileName (files [1]);
                }
            }
            // Assigned in every branch of the if-chain below, so the compiler accepts its later
            // use. The four flag combinations each have a single-file and a multi-file id, eight
            // in all. A caller changing the flags changes only this phrase, never the name text or
            // the destination.
            string f;
            if (firstMode) {
                // firstMode true and secondMode false: 5540 for several files, 5549 for one. The
                // plural test here counts all files, the same test used for the name text, so a
                // two-file list is treated as plural in both places.
                if (!secondMode) { if (global::System.Linq.Enumerable.Count (files) > 1) {
                        f = StringLookup.Get (5540);
                    } else {
                        f = StringLookup.Get (5549);
                    }
                } else if (global::System.Linq.Enumerable.Count (files) > 1) {
                    // firstMode and secondMode both true: 5556 for several files, 5573 for one.
                    f = StringLookup.Get (5556);
                } else {
                    f = StringLookup.Get (5573);
                }
            } else if (!secondMode) { if (global::System.Linq.Enumerable.Count (files) > 1) {
                    // firstMode false and secondMode false: 5588 for several files, 5595 for one.
                    f = StringLookup.Get (5588);
                } else {
                    f = StringLookup.Get (5595);
                }
            } else if (global::System.Linq.Enumerable.Count (files) > 1) {
                // firstMode false and secondMode true: 5600 for several files, 5615 for one.
                f = StringLookup.Get (5600);
            } else {
                f = StringLookup.Get (5615);
            }
            // String.Join treats a null array element as empty. A null destination therefore still
            // yields the separator after the phrase, followed by nothing. The separator is looked
            // up on every call, like the phrase ids, so it can differ from what the fields
            // captured at initialization.
            lr = global::System.String.Join (StringLookup.Get (197), new string [] { e, f, destination, });
            return lr;
        }
        /// <summary>
        /// This and the wrapper methods that follow share one pattern: prefix, caller text, suffix,
        /// each pair with its own ids. A null argument becomes empty, so the result is never null.
        /// The caller text is not checked or trimmed.
        /// </summary>
        internal static string WrapLabel (string text) {
            return StringLookup.Get (5628) + text + StringLookup.Get (5719);
        }
        /// <summary>
        /// The path is inserted exactly as given. It is not normalized, shortened or checked for
        /// existence, so relative paths or trailing separators appear in the result unchanged.
        /// </summary>
        internal static string WrapPathText (string path) {
            return StringLookup.Get (5812) + path + StringLookup.Get (5853);
        }
        /// <summary>
        /// Unlike the wrappers around it, this adds only a suffix. AppendSuffix(null) therefore
        /// returns the Get(5886) text alone.
        /// </summary>
        internal static string AppendSuffix (string text) {
            return text + StringLookup.Get (5886);
        }
        /// <summary>
        /// The number is inserted with no offset or formatting beyond int.ToString under the
        /// current culture. A caller holding a zero-based index that wants a one-based display must
        /// adjust it first; for example, passing 0 prints "0".
        /// </summary>
        internal static string FormatIndexMessage (int number) {
            return StringLookup.Get (5917) + number + StringLookup.Get (6014);
        }
        /// <summary>
        /// Like the other wrappers, this reads both ids on every call, so changes in the table show
        /// up without restarting, unlike the readonly fields.
        /// </summary>
        internal static string WrapHint (string text) {
            return StringLookup.Get (6065) + text + StringLookup.Get (6108);
        }
        internal static string WrapNote (string text) {
            return StringLookup.Get (6139) + text + StringLookup.Get (6166);
        }
        internal static string WrapCaption (string text) {
            return StringLookup.Get (6195) + text + StringLookup.Get (6226);
        }
        internal static string WrapTip (string text) {
            return StringLookup.Get (6247) + text + StringLookup.Get (6270);
        }

        /// <summary>
        /// Back among the fixed fields. Each keeps the value fetched at type initialization for the
        /// rest of the process, so any change to the table after that is not seen here.
        /// </summary>
        internal static readonly string SpoofingDetectedHeader = StringLookup.Get (7241);
        internal static readonly string OK = StringLookup.Get (7278);
        internal static readonly string Cancel = StringLookup.Get (7283);
        internal static readonly string Help = StringLookup.Get (7296);
        internal static readonly string Files = StringLookup.Get (7305);
        internal static readonly string Folder = StringLookup.Get (7316);
        internal static readonly string LookThrough = StringLookup.Get (7329);

        /// <summary>
        /// The back and forward entries are stored separately, including the tab-specific variants
        /// and the hold-mouse messages. Any joining with tab names or counts happens outside this
        /// class.
        /// </summary>
        internal static readonly string Tab = StringLookup.Get (7354);
        internal static readonly string Back = StringLookup.Get (7361);
        internal static readonly string GoBackTo = StringLookup.Get (7370);
        internal static readonly string GoBackToTab = StringLookup.Get (7391);
        internal static readonly string HoldMouseMessageBack = StringLookup.Get (7420);
        internal static readonly string GoForwardTo = StringLookup.Get (7584);
        internal static readonly string HoldMouseMessageForward = StringLookup.Get (7611);
        internal static readonly string ForwardToTab = StringLookup.Get (7773);
        internal static readonly string Forward = StringLookup.Get (7808);

        internal static readonly string SelectSubfolderToStartBrowsing = StringLookup.Get (7823);
        internal static readonly string NoBrowsableFolderIsSelected = StringLookup.Get (7896);
        internal static readonly string ItemNotExist = StringLookup.Get (7959);

        /// <summary>
        /// The product and license texts are fetched the same way as every other label. Their ids
        /// sit in the same rising sequence, so they carry nothing that sets them apart from the
        /// other fields.
        /// </summary>
        internal static readonly string CompanyName = StringLookup.Get (7998);
        internal static readonly string Copyright = StringLookup.Get (8023);
        internal static readonly string Version = StringLookup.Get (8042);
        internal static readonly string ProductName = StringLookup.Get (8057);
        internal static readonly string AboutWindowTitle = StringLookup.Get (8082);
        internal static readonly string ProductKeyNumber = StringLookup.Get (8123);
        internal static readonly string LicenseComputer = StringLookup.Get (8160);
        internal static readonly string LicenseUser = StringLookup.Get (8249);
        internal static readonly string LicensePortable = StringLookup.Get (8336);
        internal static readonly string TrialVersion = StringLookup.Get (8409);
        internal static readonly string AboutBuyRegister = StringLookup.Get (8470);

        internal static readonly string EditFolders = StringLookup.Get (8589);

        /// <summary>
        /// Ids here are far apart for neighbouring fields. That says nothing about the text length
        /// to rely on; only the ids themselves are used.
        /// </summary>
        internal static readonly string AppCrashedMessage = StringLookup.Get (8614);
        internal static readonly string DescribeBug = StringLookup.Get (8794);
        internal static readonly string BugReportTitle = StringLookup.Get (8911);
        internal static readonly string ChangeFileTypeByEditingExtension = StringLookup.Get (8932);
        internal static readonly string ExtensionEditWarning = StringLookup.Get (9025);
        internal static readonly string ChangeFileTypeTitle = StringLookup.Get (9165);
        internal static readonly string ShowSubfolders = StringLookup.Get (9198);
        internal static readonly string DefaultFolder = StringLookup.Get (9229);
        internal static readonly string ItemListName = StringLookup.Get (9258);
        internal static readonly string UpdateDefaults = StringLookup.Get (9277);
        internal static readonly string ResetToDefault = StringLookup.Get (9318);
        internal static readonly string LookThroughSubfolders = StringLookup.Get (9355);
        internal static readonly string SortBy = StringLookup.Get (9402);
        internal static readonly string SmartSort = StringLookup.Get (9417);
        /// <summary>
        /// Name takes id 3422, well below the surrounding ids. Editing the table entry for 3422
        /// therefore affects this field, and any other code that looks up 3422, regardless of where
        /// the field sits in this list.
        /// </summary>
        internal static readonly string Name = StringLookup.Get (3422);
        internal static readonly string DateModified = StringLookup.Get (9438);
        internal static readonly string DateAccessed = StringLookup.Get (9465);
        internal static readonly string Size = StringLookup.Get (9492);

        internal static readonly string FolderIncludedInItemsList = StringLookup.Get (9501);
        internal static readonly string SelectFolderToAdd = StringLookup.Get (9606);
        internal static readonly string InsteadOfFolder = StringLookup.Get (9663);

        internal static readonly string DefaultArchive = StringLookup.Get (9698);

        internal static readonly string EditItemsListTitle = StringLookup.Get (9729);

        internal static readonly string SelectedFilesNotVisible = StringLookup.Get (9758);
        internal static readonly string ClearAllFilters = StringLookup.Get (9896);
        internal static readonly string ShowSystemFiles = StringLookup.Get (9975);

        /// <summary>
        /// The action and undo labels are independent entries. Pairing a result message with its
        /// undo label, for example Deleted with UndoDelete, is left to the code that shows them.
        /// </summary>
        internal static readonly string Deleted = StringLookup.Get (10030);
        internal static readonly string Delete = StringLookup.Get (10045);
        internal static readonly string Undo = StringLookup.Get (10058);
        internal static readonly string UndoDelete = StringLookup.Get (10067);

        internal static readonly string Select = StringLookup.Get (10090);
        internal static readonly string SelectPaste = StringLookup.Get (10103);
        internal static readonly string Moved = StringLookup.Get (10174);
        internal static readonly string Copied = StringLookup.Get (10185);
        internal static readonly string ToFolder = StringLookup.Get (10198);
        internal static readonly string Move = StringLookup.Get (10217);
        internal static readonly string UndoMove = StringLookup.Get (10226);
        internal static readonly string UndoCopy = StringLookup.Get (10245);
        internal static readonly string Link = StringLookup.Get (10264);
        internal static readonly string Links = StringLookup.Get (10273);

        /// <summary>
        /// The permanent-delete warning and its title are separate fields, each fetched once, like
        /// every field in this class.
        /// </summary>
        internal static readonly string PermanentDeleteWarning = StringLookup.Get (10284);
        internal static readonly string PermanentDeleteTitle = StringLookup.Get (10782);

        internal static readonly string ClipboardItem = StringLookup.Get (10859);
        internal static readonly string ClipboardItems = StringLookup.Get (10888);

        internal static readonly string NotFound = StringLookup.Get (10919);
        internal static readonly string NotAttached = StringLookup.Get (10930);
        internal static readonly string FilesAttached = StringLookup.Get (11039);
        internal static readonly string NoEmailableItems = StringLookup.Get (11110);

        internal static readonly string Archived = StringLookup.Get (11209);
        internal static readonly string UndoArchive = StringLookup.Get (11226);

        internal static readonly string ExctractedMessage = StringLookup.Get (11251);
        internal static readonly string UndoExtract = StringLookup.Get (11284);

        internal static readonly string RestoredFromRecycleBin = StringLookup.Get (11317);
        /// <summary>
        /// Not readonly, unlike nearly every field here, so code in this assembly may assign it.
        /// Any reader after such an assignment sees the new value rather than the looked-up one.
        /// </summary>
        internal static string UndoRename = StringLookup.Get (11368);
        internal static readonly string RenamedMessage = StringLookup.Get (11391);

        internal static readonly string UndoAttributeChange = StringLookup.Get (11420);
        internal static readonly string Marked = StringLookup.Get (11463);
        internal static readonly string Unmarked = StringLookup.Get (11482);
        internal static readonly string Hidden = StringLookup.Get (11505);
        internal static readonly string Encrypted = StringLookup.Get (11518);

        internal static readonly string NotFoundInFolder = StringLookup.Get (11537);
        internal static readonly string NotFoundInRecycleBin = StringLookup.Get (11576);

        internal static readonly string Created = StringLookup.Get (11625);
        internal static readonly string UndoItemCreation = StringLookup.Get (11640);

        /// <summary>
        /// Singular and plural forms are stored as separate entries, for example Subfolder and
        /// Subfolders, and Item and Items. Choosing between them by count is done by callers, not
        /// here.
        /// </summary>
        internal static readonly string Subfolder = StringLookup.Get (11673);
        internal static readonly string Subfolders = StringLookup.Get (11692);
        internal static readonly string Plus = StringLookup.Get (11713);
        internal static readonly string Item = StringLookup.Get (11722);
        /// <summary>
        /// Id 11731 is also used by ItemsOptions further down, so both fields hold the same
        /// looked-up text. Changing that table entry changes both.
        /// </summary>
        internal static readonly string Items = StringLookup.Get (11731);
        internal static readonly string Selected = StringLookup.Get (11742);

        /// <summary>
        /// These are plain labels with no formatting slots, so nothing is inserted into them here.
        /// </summary>
        internal static readonly string Bookmarks = StringLookup.Get (11759);
        internal static readonly string RecycleBin = StringLookup.Get (11778);
        internal static readonly string Frequent = StringLookup.Get (11801);
        internal static readonly string Recent = StringLookup.Get (11818);
        internal static readonly string Browse = StringLookup.Get (11831);

        internal static readonly string EditDots = StringLookup.Get (11850);

        internal static readonly string Remove = StringLookup.Get (11865);
        internal static readonly string MoveUp = StringLookup.Get (11878);
        internal static readonly string MoveDown = StringLookup.Get (11893);
        internal static readonly string Properties = StringLookup.Get (11912);

        internal static readonly string CommandsBar = StringLookup.Get (11933);
        internal static readonly string LaunchBar = StringLookup.Get (11958);

        internal static readonly string New = StringLookup.Get (11979);
        internal static readonly string NewTooltip = StringLookup.Get (11986);
        internal static readonly string Templates = StringLookup.Get (12142);
        internal static readonly string AddTemplate = StringLookup.Get (12161);
        internal static readonly string EditTemplates = StringLookup.Get (12192);

        internal static readonly string LocationBarTooltip = StringLookup.Get (12221);
        internal static readonly string Go = StringLookup.Get (12292);

        internal static readonly string ClearSearchText = StringLookup.Get (12297);

        internal static readonly string ItemsCapitalized = StringLookup.Get (12340);
        internal static readonly string ItemsList = StringLookup.Get (12351);
        internal static readonly string LookThroughSubfoldersCapitalized = StringLookup.Get (12386);

        internal static readonly string Refresh = StringLookup.Get (12433);

        internal static readonly string EditItemsListDots = StringLookup.Get (12448);

        internal static readonly string PinToSidebar = StringLookup.Get (12483);

        internal static readonly string Application = StringLookup.Get (12512);

        internal static readonly string App = StringLookup.Get (12535);

        internal static readonly string OptionsDots = StringLookup.Get (12542);
        internal static readonly string SubmitFeedback = StringLookup.Get (12563);
        internal static readonly string Exit = StringLookup.Get (12594);

        internal static readonly string PinCurrentItemsList = StringLookup.Get (12603);
        internal static readonly string BrowseToPin = StringLookup.Get (12646);
        internal static readonly string NewTab = StringLookup.Get (12711);
        internal static readonly string UnpinFromLaunchBar = StringLookup.Get (12726);

        internal static readonly string MoveTo = StringLookup.Get (12769);
        internal static readonly string Archive = StringLookup.Get (12784);
        internal static readonly string DeleteToolTip = StringLookup.Get (12799);
        internal static readonly string CutToolTip = StringLookup.Get (12971);
        internal static readonly string CopyToolTip = StringLookup.Get (13050);

        internal static readonly string Open = StringLookup.Get (13131);
        internal static readonly string OpenTooltip = StringLookup.Get (13140);
        internal static readonly string Send = StringLookup.Get (13444);
        internal static readonly string SendTooltip = StringLookup.Get (13453);

        internal static readonly string ExtractHere = StringLookup.Get (13807);
        internal static readonly string ExtractHereTooltip = StringLookup.Get (13832);
        internal static readonly string PropertiesTooltip = StringLookup.Get (14002);

        internal static readonly string EditAsNewFile = StringLookup.Get (14232);
        internal static readonly string EditAsNewFileTooltip = StringLookup.Get (14265);

        internal static readonly string Restore = StringLookup.Get (14372);
        internal static readonly string RestoreTooltip = StringLookup.Get (14387);

        internal static readonly string OpenOriginalLocation = StringLookup.Get (14531);
        internal static readonly string OpenOriginalLocationLower = StringLookup.Get (14576);
        internal static readonly string OpenOriginalLocationTooltip = StringLookup.Get (14621);

        internal static readonly string ShowFilterPanel = StringLookup.Get (14718);
        internal static readonly string SelectGeneralItemType = StringLookup.Get (14761);
        internal static readonly string AlwaysShowHidden = StringLookup.Get (14838);
        internal static readonly string Close = StringLookup.Get (14887);

        internal static readonly string NotVisibleOnSetting = StringLookup.Get (14898);
        internal static readonly string OpeningDots = StringLookup.Get (14961);
        internal static readonly string DoesntExists = StringLookup.Get (14982);
        internal static readonly string LookingThroughDisabled = StringLookup.Get (15009);
        internal static readonly string NoBookmarks = StringLookup.Get (15155);
        internal static readonly string NoItems = StringLookup.Get (15313);
        internal static readonly string Earlier = StringLookup.Get (15356);
        internal static readonly string Today = StringLookup.Get (15373);
        internal static readonly string ThisWeek = StringLookup.Get (15384);
        internal static readonly string Old = StringLookup.Get (15403);
        internal static readonly string LastWeek = StringLookup.Get (15410);
        internal static readonly string AllItemsTypes = StringLookup.Get (15429);
        internal static readonly string Edit = StringLookup.Get (15458);

        /// <summary>
        /// The three parts are separate fields with separate ids. This class never combines them,
        /// so any order or spacing between them is decided by the code that uses them.
        /// </summary>
        internal static readonly string DefaultArchiveChanged1 = StringLookup.Get (15467);
        internal static readonly string DefaultArchiveChanged2 = StringLookup.Get (15506);
        internal static readonly string DefaultArchiveChanged3 = StringLookup.Get (15533);
        internal static readonly string MainArchive = StringLookup.Get (15620);

        internal static readonly string ChoseDefaultArchive = StringLookup.Get (15645);

        internal static readonly string Desk = StringLookup.Get (15720);
        internal static readonly string NotInTrustMode = StringLookup.Get (15729);
        internal static readonly string CannotCreateDirectory = StringLookup.Get (15987);
        /// <summary>
        /// The only field built from more than one id: four lookups joined with no separator
        /// between them. Any spacing or line breaks must already be part of the looked-up texts.
        /// All four ids are read once during type initialization.
        /// </summary>
        internal static readonly string WelcomeMessage = (StringLookup.Get (16038) + StringLookup.Get (16228) + StringLookup.Get (16516) + StringLookup.Get (16706));
        internal static readonly string YesWhatToDo = StringLookup.Get (16848);
        internal static readonly string CannotReadRegistry = StringLookup.Get (16881);
        internal static readonly string BrowseNetwork = StringLookup.Get (17107);
        internal static readonly string Network = StringLookup.Get (17136);

        internal static readonly string SelectTemplate = StringLookup.Get (17151);
        internal static readonly string SelectFolderOpen = StringLookup.Get (17220);

        internal static readonly string SelectAll = StringLookup.Get (17269);
        internal static readonly string DeselectAll = StringLookup.Get (17290);
        internal static readonly string Unregister = StringLookup.Get (17315);
        internal static readonly string BuyRegister = StringLookup.Get (17336);
        internal static readonly string SelectAllTooltip = StringLookup.Get (17361);
        internal static readonly string DeselectAllTooltip = StringLookup.Get (17412);
        internal static readonly string UnregisterError = StringLookup.Get (17467);
        /// <summary>
        /// The unregister success and failure messages are split across numbered fields, each
        /// fetched once. As with the default-archive texts, this class does not join them.
        /// </summary>
        internal static readonly string UnregisterSuccess1 = StringLookup.Get (17500);
        internal static readonly string UnregisterSuccess2 = StringLookup.Get (17668);
        internal static readonly string UnregisterSuccess3 = StringLookup.Get (17765);
        internal static readonly string UnregisterSuccessTitle = StringLookup.Get (17897);
        internal static readonly string UnregisterFailed1 = StringLookup.Get (17938);
        internal static readonly string UnregisterFailed2 = StringLookup.Get (18009);
        internal static readonly string RegisterFailed = StringLookup.Get (18159);
        internal static readonly string CheckApplicationClosing = StringLookup.Get (18228);
        internal static readonly string CheckInternetConnection = StringLookup.Get (18670);
        internal static readonly string AutoRegistrationFailed = StringLookup.Get (18747);
        internal static readonly string TrialInfo = StringLookup.Get (18893);
        internal static readonly string TrialExpired = StringLookup.Get (19171);
        internal static readonly string TrialExpiredTitle = StringLookup.Get (19397);
        internal static readonly string AutomaticRegistrationFailedTitle = StringLookup.Get (19424);

        /// <summary>
        /// The license error texts are ordinary fields. If their lookups fail, initialization of
        /// the whole class fails, not just these two fields.
        /// </summary>
        internal static readonly string LicenseCorrupted = StringLookup.Get (19483);
        internal static readonly string LicenseError = StringLookup.Get (19659);

        internal static readonly string SelectExactFileType = StringLookup.Get (19686);
        internal static readonly string ShowOnly = StringLookup.Get (19753);

        internal static readonly string ItemName = StringLookup.Get (19772);
        internal static readonly string CreateItemIn = StringLookup.Get (19793);
        internal static readonly string SwitchToFolder = StringLookup.Get (19824);
        internal static readonly string CurrentFolder = StringLookup.Get (19917);
        internal static readonly string CurrentView = StringLookup.Get (19946);

        /// <summary>
        /// The question and title are stored apart, so a dialog showing them reads two independent
        /// entries.
        /// </summary>
        internal static readonly string OverwriteQuestion = StringLookup.Get (19971);
        internal static readonly string OverwriteTitle = StringLookup.Get (20090);
        internal static readonly string InvalidInput = StringLookup.Get (20115);

        internal static readonly string AskBeforeDelete = StringLookup.Get (20142);

        internal static readonly string ShowApplicationIcon = StringLookup.Get (20199);
        internal static readonly string TaskbarOnly = StringLookup.Get (20256);
        internal static readonly string NotificationAreaOnly = StringLookup.Get (20281);
        internal static readonly string TaskbarAndNotificationArea = StringLookup.Get (20326);

        internal static readonly string AllowBookmarkingRemovable = StringLookup.Get (20385);
        internal static readonly string ShowThumbsAllFiles = StringLookup.Get (20462);
        internal static readonly string ClearHistoryData = StringLookup.Get (20581);

        internal static readonly string SingleClickOpen = StringLookup.Get (20618);
        internal static readonly string AlwaysMinimizeNotifications = StringLookup.Get (20699);
        internal static readonly string Options = StringLookup.Get (20766);
        internal static readonly string RestartRequired = StringLookup.Get (20781);

        internal static readonly string RecordHistory = StringLookup.Get (20929);
        internal static readonly string HistoryCleared = StringLookup.Get (21063);
        internal static readonly string BuyInfo = StringLookup.Get (21100);
        internal static readonly string Buy = StringLookup.Get (21256);
        internal static readonly string RegInfo = StringLookup.Get (21263);
        internal static readonly string Register = StringLookup.Get (21699);

        internal static readonly string Format = StringLookup.Get (21716);
        /// <summary>
        /// The numbered license fields are separate entries from LicenseComputer and LicenseUser
        /// above, with their own ids. Editing one does not change the other.
        /// </summary>
        internal static readonly string LicenseComputer1 = StringLookup.Get (21729);
        internal static readonly string LicenseUser1 = StringLookup.Get (21832);

        internal static readonly string RegistrationError = StringLookup.Get (21953);
        internal static readonly string RegistrationErrorMessage = StringLookup.Get (21990);
        internal static readonly string RegistrationSuccessful = StringLookup.Get (22184);

        internal static readonly string RegistrationSuccessfulComputer = StringLookup.Get (22231);
        internal static readonly string RegistrationSuccessfulUser = StringLookup.Get (22643);
        internal static readonly string RegistrationSuccessfulPortable = StringLookup.Get (23067);

        internal static readonly string LicenseWarning = StringLookup.Get (23215);
        internal static readonly string LicensWarningMessage = StringLookup.Get (23246);

        internal static readonly string AdminInfo = StringLookup.Get (23888);
        internal static readonly string AdminInfoTooltip = StringLookup.Get (24052);
        internal static readonly string OldTabs = StringLookup.Get (24163);
        internal static readonly string SelectArchiveSubfolder = StringLookup.Get (24180);
        internal static readonly string ToRecycleBin = StringLookup.Get (24235);
        internal static readonly string Permanently = StringLookup.Get (24264);
        internal static readonly string OpenWith = StringLookup.Get (24287);
        internal static readonly string OpenContainingFolder = StringLookup.Get (24312);
        internal static readonly string OpenContaingFolderLower = StringLookup.Get (24357);
        internal static readonly string AttachToEmail = StringLookup.Get (24402);
        internal static readonly string CopyToZip = StringLookup.Get (24433);
        internal static readonly string MoveToNewFolder = StringLookup.Get (24464);

        internal static readonly string IncludeInSidebarNode = StringLookup.Get (24501);
        internal static readonly string NewSidebarNode = StringLookup.Get (24550);

        internal static readonly string HiddenCapital = StringLookup.Get (24583);
        internal static readonly string EncryptedCapital = StringLookup.Get (24596);

        internal static readonly string Bookmarked = StringLookup.Get (24615);
        internal static readonly string Template = StringLookup.Get (24636);

        internal static readonly string PinToLaunchBar = StringLookup.Get (24653);
        internal static readonly string AllDots = StringLookup.Get (24688);
        /// <summary>
        /// To takes id 4662, outside the rising sequence around it. Its value depends only on that
        /// id, not on its position in the class.
        /// </summary>
        internal static readonly string To = StringLookup.Get (4662);

        internal static readonly string SelectFolderToMoveItems = StringLookup.Get (24701);
        internal static readonly string SelectFolderToCopyItems = StringLookup.Get (24780);
        internal static readonly string PasteInto = StringLookup.Get (24859);
        internal static readonly string PasteIntoItem = StringLookup.Get (24880);
        internal static readonly string FileType = StringLookup.Get (24911);

        internal static readonly string DropTo = StringLookup.Get (24930);

        internal static readonly string SelectToolTip = StringLookup.Get (24945);
        internal static readonly string RenameToolTip = StringLookup.Get (25285);

        /// <summary>
        /// The status and tooltip texts below each come from a single lookup with no inserted
        /// values. Counts and names are added elsewhere where needed.
        /// </summary>
        internal static readonly string FileOperationInProgress = StringLookup.Get (25451);
        internal static readonly string LinkNotExist = StringLookup.Get (25574);
        internal static readonly string RenameThisItem = StringLookup.Get (25613);
        internal static readonly string RenameNotAllowed = StringLookup.Get (25646);
        internal static readonly string AddToBookmarksTooltip = StringLookup.Get (25689);
        internal static readonly string RemoveFromTemplates = StringLookup.Get (25742);
        internal static readonly string RemoveFromBookmarks = StringLookup.Get (25805);
        internal static readonly string RestoreTooltip2 = StringLookup.Get (25868);
        internal static readonly string DeskTooltip = StringLookup.Get (25947);
        internal static readonly string ArchiveNodeTooltip = StringLookup.Get (26083);
        internal static readonly string BookmarksTooltip = StringLookup.Get (26231);
        internal static readonly string RecycleTooltip = StringLookup.Get (26302);
        internal static readonly string DisksTooltip = StringLookup.Get (26419);
        internal static readonly string RecentTooltip = StringLookup.Get (26526);
        internal static readonly string FrequentTooltip = StringLookup.Get (26629);
        internal static readonly string PersonalFolders = StringLookup.Get (26728);
        internal static readonly string DefaultLocationbarText = StringLookup.Get (26761);
        internal static readonly string EmptyRecycleBin = StringLookup.Get (26840);
        internal static readonly string FileIsMissing = StringLookup.Get (26851);
        internal static readonly string NoUSBSerial = StringLookup.Get (27065);
        internal static readonly string WindowsScriptHosting = StringLookup.Get (27180);
        internal static readonly string EmailAddress = StringLookup.Get (27269);
        internal static readonly string ReportNotSent = StringLookup.Get (27330);
        internal static readonly string MinorVersionAvailable = StringLookup.Get (27373);
        internal static readonly string MajorVersionAvailable = StringLookup.Get (27426);
        internal static readonly string Download = StringLookup.Get (27481);
        internal static readonly string DownloadCompleted = StringLookup.Get (27498);
        internal static readonly string DownloadFailed = StringLookup.Get (27672);
        internal static readonly string CorruptedInstallation = StringLookup.Get (27703);

        /// <summary>
        /// The tag-related fields follow the same once-at-initialization rule as the rest of the
        /// class.
        /// </summary>
        internal static readonly string Tags = StringLookup.Get (27826);
        internal static readonly string TagsExcluded = StringLookup.Get (27835);
        internal static readonly string Complete = StringLookup.Get (27862);
        internal static readonly string ImportingData = StringLookup.Get (27871);
        internal static readonly string Disks = StringLookup.Get (27906);
        internal static readonly string ContextualFolders = StringLookup.Get (27917);
        internal static readonly string ContextualTabsTooltip = StringLookup.Get (27954);
        internal static readonly string Pinned = StringLookup.Get (28146);
        internal static readonly string History = StringLookup.Get (28159);
        internal static readonly string OpenInNewTab = StringLookup.Get (28188);
        internal static readonly string OpenInNewTabs = StringLookup.Get (28235);
        internal static readonly string Bookmark = StringLookup.Get (28284);
        internal static readonly string Snooze = StringLookup.Get (28301);
        internal static readonly string Add = StringLookup.Get (28314);
        internal static readonly string NewTag = StringLookup.Get (28327);
        internal static readonly string Color = StringLookup.Get (28342);
        internal static readonly string EditTag = StringLookup.Get (28353);
        internal static readonly string ArchiveTooltip = StringLookup.Get (28370);
        internal static readonly string ShowTagsTooltip = StringLookup.Get (28518);
        internal static readonly string RemoveTagsTooltip = StringLookup.Get (28573);
        internal static readonly string Change = StringLookup.Get (28620);
        internal static readonly string TagsExcludedBig = StringLookup.Get (28639);
        internal static readonly string More = StringLookup.Get (28666);
        internal static readonly string NoFolders = StringLookup.Get (28675);
        internal static readonly string NoTags = StringLookup.Get (28696);
        internal static readonly string Clear = StringLookup.Get (28711);
        internal static readonly string Time = StringLookup.Get (28722);
        internal static readonly string Tag = StringLookup.Get (28731);
        internal static readonly string NeverMove = StringLookup.Get (28738);
        /// <summary>
        /// Shares id 11731 with Items above, so both fields always start with the same text.
        /// </summary>
        internal static readonly string ItemsOptions = StringLookup.Get (11731);
        internal static readonly string ReminderOnTimeExpiry = StringLookup.Get (28807);
        internal static readonly string AutoRemoveTag = StringLookup.Get (28896);
        /// <summary>
        /// The time-unit labels are stored as plain text, with no plural handling; any choice by
        /// amount is made outside this class.
        /// </summary>
        internal static readonly string Hours = StringLookup.Get (28987);
        internal static readonly string Days = StringLookup.Get (28998);
        internal static readonly string Months = StringLookup.Get (29007);
        internal static readonly string Years = StringLookup.Get (29020);
        internal static readonly string DefaultTimeToActivateEvents = StringLookup.Get (29031);

        internal static readonly string SelectTags = StringLookup.Get (29110);
        internal static readonly string SelectFolders = StringLookup.Get (29133);
        internal static readonly string ShowReminders = StringLookup.Get (29162);
        internal static readonly string SelectNewTime = StringLookup.Get (29191);
        internal static readonly string ClearAll = StringLookup.Get (29222);
        internal static readonly string AutoSwitchTag = StringLookup.Get (29241);
        internal static readonly string When = StringLookup.Get (29284);
        internal static readonly string TagIsRemoved = StringLookup.Get (29293);
        internal static readonly string EventIsTriggered = StringLookup.Get (29330);
        internal static readonly string Reminder = StringLookup.Get (29375);
        internal static readonly string TagRemoval = StringLookup.Get (29392);
        internal static readonly string AutomaticNextTag = StringLookup.Get (29415);
        internal static readonly string WillBeTriggered = StringLookup.Get (29452);
        internal static readonly string EditTags = StringLookup.Get (29495);
        internal static readonly string ClearTags = StringLookup.Get (29520);
        internal static readonly string CopyToClipboard = StringLookup.Get (29549);
        internal static readonly string AddTagChain = StringLookup.Get (29646);
        internal static readonly string EnterTagChainNames = StringLookup.Get (29673);
        internal static readonly string DefineColorOfFirstTag = StringLookup.Get (29780);
        internal static readonly string DefineColorOfLastTag = StringLookup.Get (29859);
        internal static readonly string AutoCollapse = StringLookup.Get (29936);
        internal static readonly string Postpone = StringLookup.Get (29963);
        internal static readonly string ReminderTime = StringLookup.Get (29980);
        internal static readonly string RemoveOldRecycleBin = StringLookup.Get (30011);
        internal static readonly string ExtractAndDelete = StringLookup.Get (30098);
        internal static readonly string DeleteZipOnExtract = StringLookup.Get (30145);
        internal static readonly string AddToClipboard = StringLookup.Get (30230);

        /// <summary>
        /// Even the separator-like entries come from the table rather than from literals, so their
        /// text is whatever Get returns for these ids, captured once at type initialization like
        /// the other fields.
        /// </summary>
        internal static readonly string Comma = StringLookup.Get (30251);
        internal static readonly string Space = StringLookup.Get (30258);
        internal static readonly string ComputerRow = StringLookup.Get (30263);
        internal static readonly string DeleteContentTable = StringLookup.Get (30270);
        internal static readonly string OptionsHelpTopic = StringLookup.Get (30311);
  }
}
