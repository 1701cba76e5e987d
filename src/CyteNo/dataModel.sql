-- The database of tags, bookmarks, reminders, templates and usage statistics: the six tables of
-- the entity model (Model.Designer.cs, dataModel.Designer.cs), named as its entity sets and
-- properties. Each navigation property follows one of the foreign keys below. Most rows get
-- their id from the program (max + 1); a row that the program adds with id 0 gets a new one from
-- the store (AUTOINCREMENT: an id that no row has had before).
CREATE TABLE [files] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [path] TEXT NOT NULL
);

CREATE TABLE [tags] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [title] TEXT NOT NULL,
    [colorr] TINYINT,
    [colorg] TINYINT,
    [colorb] TINYINT,
    [nexttagid] INTEGER,
    [highertagid] INTEGER,
    [index] INTEGER,
    [reminder] BIT,
    [snooze] BIT,
    [tagperiod] TINYINT,
    [periodvalue] INT,
    [autotagonevent] BIT,
    [minThreshold] INTEGER,
    [maxThreshold] INTEGER
);

CREATE TABLE [data] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [fileid] INTEGER NOT NULL REFERENCES [files] ([id]),
    [tagid] INTEGER NOT NULL REFERENCES [tags] ([id]),
    [LastAccess] DATETIME,
    [Frequency] INT,
    [DataID] INTEGER NOT NULL DEFAULT 0,
    [Extension] TEXT,
    [Template] BIT NOT NULL DEFAULT 0,
    [IsReminder] BIT NOT NULL DEFAULT 0
);

CREATE TABLE [CriticalTimes] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [eventtime] DATETIME,
    [dataid] INTEGER REFERENCES [data] ([id])
);

CREATE TABLE [statistics] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [From] TEXT,
    [To] TEXT,
    [OperationType] TINYINT,
    [LastEventTime] DATETIME,
    [Frequency] INT
);

CREATE TABLE [CustomOrder] (
    [id] INTEGER PRIMARY KEY AUTOINCREMENT,
    [collectionid] INTEGER NOT NULL,
    [fileid] INTEGER NOT NULL REFERENCES [files] ([id]),
    [order] INTEGER NOT NULL
);

-- The built-in tags: bookmark, template, reminder (reminds when its time comes) and snooze
-- (removes itself when its time comes, and keeps the item off the Desk until then). The titles
-- are the markers that the program shows for UiStrings.Bookmark, Template, Reminder and Snooze.
-- None switches to a next tag: nexttagid -1, as the tag editor stores it.
INSERT INTO [tags] ([id], [title], [index], [reminder], [snooze], [nexttagid]) VALUES (0, '#28284', 0, 0, 0, -1);
INSERT INTO [tags] ([id], [title], [index], [reminder], [snooze], [nexttagid]) VALUES (1, '#24636', 1, 0, 0, -1);
INSERT INTO [tags] ([id], [title], [index], [reminder], [snooze], [nexttagid]) VALUES (2, '#29375', 2, 1, 0, -1);
INSERT INTO [tags] ([id], [title], [index], [reminder], [snooze], [nexttagid]) VALUES (3, '#28301', 3, 0, 1, -1);
