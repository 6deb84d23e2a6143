-- The tables the repositories read and write: only their columns, in the plainest form.
-- Made for SQLite (Mono.Data.Sqlite) in the example and the tests.

-- Cloud users and SOD
CREATE TABLE CloudToDesktopUsers (DesktopUserId INTEGER PRIMARY KEY, DesktopUserLogin TEXT, CloudEmail TEXT, IsIntegrated INTEGER NOT NULL);
CREATE TABLE SodCloudDocumentPreviews (DocumentGuid TEXT PRIMARY KEY, SodDocumentPreview TEXT, DocumentFetchTime DATETIME);
CREATE TABLE SodCloudEvents (Id INTEGER PRIMARY KEY AUTOINCREMENT, DocumentGuid TEXT, JsonEvent TEXT, TimeStamp DATETIME);

-- Contact persons

-- Attachments and HTML preview
CREATE TABLE Attachments (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Description TEXT, OwnerType TEXT, OwnerId INTEGER, CreatedByUserId INTEGER, CreatedDateTime DATETIME, ModuleCode TEXT, ShouldSend INTEGER, IsPrivate INTEGER NOT NULL, UrlLink TEXT, Tags TEXT, SentByUserId INTEGER, SentDateTime DATETIME, EmailRecipients TEXT, ContentType TEXT, Content BLOB);
CREATE TABLE Users (Id INTEGER PRIMARY KEY, Login TEXT);

-- KSeF

-- Column layouts, search columns and markers

-- Dictionaries, bank accounts
