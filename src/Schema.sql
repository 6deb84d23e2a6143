-- The tables the repositories read and write: only their columns, in the plainest form.
-- Made for SQLite (Mono.Data.Sqlite) in the example and the tests.

-- Cloud users and SOD
CREATE TABLE CloudToDesktopUsers (DesktopUserId INTEGER PRIMARY KEY, DesktopUserLogin TEXT, CloudEmail TEXT, IsIntegrated INTEGER NOT NULL);
CREATE TABLE SodCloudDocumentPreviews (DocumentGuid TEXT PRIMARY KEY, SodDocumentPreview TEXT, DocumentFetchTime DATETIME);
CREATE TABLE SodCloudEvents (Id INTEGER PRIMARY KEY AUTOINCREMENT, DocumentGuid TEXT, JsonEvent TEXT, TimeStamp DATETIME);

-- Contact persons
CREATE TABLE Contractors (Id INTEGER PRIMARY KEY AUTOINCREMENT, Shortcut TEXT, Name TEXT, Nip TEXT, Email TEXT);
CREATE TABLE ContactPersons (Id INTEGER PRIMARY KEY AUTOINCREMENT, ContractorId INTEGER, FirstName TEXT, SurName TEXT, Name TEXT, IsActive INTEGER NOT NULL DEFAULT 1, SupervisorId INTEGER);
CREATE TABLE ContactDetails (Id INTEGER PRIMARY KEY AUTOINCREMENT, ContactPersonId INTEGER, Type INTEGER, Content TEXT, DocumentTypes TEXT);
CREATE TABLE ContactPersonDocuments (ContactPersonId INTEGER, DocumentNo TEXT);
CREATE TABLE Parameters (Name TEXT PRIMARY KEY, Value TEXT);

-- Attachments and HTML preview
CREATE TABLE Attachments (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, Description TEXT, OwnerType TEXT, OwnerId INTEGER, CreatedByUserId INTEGER, CreatedDateTime DATETIME, ModuleCode TEXT, ShouldSend INTEGER, IsPrivate INTEGER NOT NULL, UrlLink TEXT, Tags TEXT, SentByUserId INTEGER, SentDateTime DATETIME, EmailRecipients TEXT, ContentType TEXT, Content BLOB);
CREATE TABLE Users (Id INTEGER PRIMARY KEY, Login TEXT);

-- KSeF
CREATE TABLE KsefCertificates (Id INTEGER PRIMARY KEY AUTOINCREMENT, Name TEXT, ValidFrom DATETIME, ValidTo DATETIME, CrtData BLOB, KeyData BLOB);
CREATE TABLE KsefCertificatesUsers (UserId INTEGER PRIMARY KEY, CertificateId INTEGER NOT NULL);

-- Column layouts, search columns and markers
CREATE TABLE LayoutSettings (UserId INTEGER, App TEXT, SettingKey TEXT, SettingName TEXT, LastUsed INTEGER NOT NULL, Irremovable INTEGER NOT NULL, Value TEXT);
CREATE TABLE CardIndexTags (Entity TEXT, ObjectId INTEGER, Tag TEXT);

-- Dictionaries, bank accounts
CREATE TABLE Dictionaries (Guid TEXT PRIMARY KEY, Name TEXT);
CREATE TABLE DictionaryElements (Id INTEGER PRIMARY KEY, DictionaryGuid TEXT, Shortcut TEXT, Title TEXT, Description TEXT);
CREATE TABLE DictionaryElementAttributes (ElementId INTEGER, Name TEXT, Value TEXT);
CREATE TABLE UserRightsGroups (UserId INTEGER, ContractorRightGroup INTEGER);
