-- QuaveVex XRAY main database (SQLite): the file the SQLiteDbDirectory setting names.
-- Make one with: sqlite3 XRAY.s3db < XRAY.sql
-- Collection_<n> tables are made at run time by CollectionManager.

CREATE TABLE Components (
  Components_Id    INTEGER PRIMARY KEY AUTOINCREMENT,
  Components_Type  TEXT NOT NULL,              -- the Revit category name, e.g. 'Walls'
  Components_OST   TEXT,                       -- its BuiltInCategory name, e.g. 'OST_Walls'
  Components_Round INTEGER NOT NULL DEFAULT 0  -- 0 none, 1..4 = 1 / .1 / .01 / .001
);

CREATE TABLE Conditions (
  Conditions_Id             INTEGER PRIMARY KEY AUTOINCREMENT,
  Components_Id             INTEGER NOT NULL,
  Conditions_Value          TEXT,              -- the rule, e.g. 'Type = Basic Wall'
  Conditions_Name           TEXT,              -- key measure id
  Conditions_Desc           TEXT,
  Conditions_Qty            TEXT,
  Conditions_Unit           TEXT,
  Conditions_ParameterName  TEXT,
  Conditions_ParameterValue TEXT,
  Conditions_Active         INTEGER NOT NULL DEFAULT 0,  -- 1 active, 0 inactive
  Conditions_Round          INTEGER NOT NULL DEFAULT 0,
  Conditions_DescSrc        INTEGER NOT NULL DEFAULT 0,
  Conditions_SortOrder      INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ConditionGroups (
  ConditionGroups_Id   INTEGER PRIMARY KEY AUTOINCREMENT,
  ConditionGroups_Name TEXT
);

CREATE TABLE ConditionsToConditionGroups (
  ConditionsToConditionGroups_Id INTEGER PRIMARY KEY AUTOINCREMENT,
  Conditions_Id                  INTEGER NOT NULL,
  ConditionGroups_Id             INTEGER NOT NULL
);

CREATE TABLE ScanningOptions (
  ScanningOptions_Id   INTEGER PRIMARY KEY AUTOINCREMENT,
  ScanningOptions_Name TEXT
);
-- Option 1 is the one the Condition Browser maps by id.
INSERT INTO ScanningOptions (ScanningOptions_Id, ScanningOptions_Name) VALUES (1, 'Report Gross Area');

CREATE TABLE ConditionsToScanningOptions (
  ConditionsToScanningOptions_Id INTEGER PRIMARY KEY AUTOINCREMENT,
  ScanningOptions_Id             INTEGER NOT NULL,
  Conditions_Id                  INTEGER NOT NULL
);

CREATE TABLE RangeGroups (
  RangeGroups_Id              INTEGER PRIMARY KEY AUTOINCREMENT,
  RangeGroups_Name            TEXT,
  RangeGroups_TargetParameter TEXT
);

CREATE TABLE Ranges (
  Ranges_Id                      INTEGER PRIMARY KEY AUTOINCREMENT,
  RangeGroups_Id                 INTEGER NOT NULL,
  Ranges_Active                  INTEGER NOT NULL DEFAULT 1,
  Ranges_StartValue              TEXT,
  Ranges_EndValue                TEXT,
  Ranges_StartInclude            INTEGER NOT NULL DEFAULT 0,
  Ranges_EndInclude              INTEGER NOT NULL DEFAULT 0,
  Ranges_KMDisplayValue          TEXT,
  Ranges_DescriptionDisplayValue TEXT
);

CREATE TABLE ConditionsToRangeGroups (
  ConditionsToRangeGroups_Id INTEGER PRIMARY KEY AUTOINCREMENT,
  Conditions_Id              INTEGER NOT NULL,
  RangeGroups_Id             INTEGER NOT NULL
);

CREATE TABLE ConditionFormulas (
  ConditionFormulas_Id      INTEGER PRIMARY KEY AUTOINCREMENT,
  ConditionFormulas_Formula TEXT
);

CREATE TABLE ConditionTags (
  ConditionTags_Id     INTEGER PRIMARY KEY AUTOINCREMENT,
  ConditionTags_Tag    TEXT,
  ConditionTags_Format TEXT
);

CREATE TABLE ConditionTagParams (
  ConditionTagParams_Id    INTEGER PRIMARY KEY AUTOINCREMENT,
  ConditionTags_Id         INTEGER NOT NULL,
  ConditionTagParams_Param TEXT,
  ConditionTagParams_Order INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE ConditionParameters (
  ConditionParameters_Id   INTEGER PRIMARY KEY AUTOINCREMENT,
  ConditionParameters_Name TEXT
);

-- In the alias and room tables the id must stay the first column (looked up with SELECT *).
CREATE TABLE LevelAlias (
  LevelAlias_Id INTEGER PRIMARY KEY AUTOINCREMENT,
  Name          TEXT,
  Alias         TEXT
);

CREATE TABLE TypeAlias (
  TypeAlias_Id         INTEGER PRIMARY KEY AUTOINCREMENT,
  Components_Id        INTEGER NOT NULL,
  TypeAlias_SourceType TEXT,
  TypeAlias_Alias      TEXT
);

CREATE TABLE ParameterAlias (
  ParameterAlias_Id        INTEGER PRIMARY KEY AUTOINCREMENT,
  Components_Id            INTEGER NOT NULL,
  ParameterAlias_Parameter TEXT,
  ParameterAlias_Alias     TEXT
);

CREATE TABLE PipelineAlias (
  PipelineAlias_Id               INTEGER PRIMARY KEY AUTOINCREMENT,
  Components_Id                  INTEGER NOT NULL,
  PipelineAlias_Type             TEXT,
  PipelineAlias_Alias            TEXT,
  PipelineAlias_DescriptionAlias TEXT
);

CREATE TABLE RoomAbbreviations (
  RoomAbbreviations_Id           INTEGER PRIMARY KEY AUTOINCREMENT,
  RoomAbbreviations_Name         TEXT,
  RoomAbbreviations_Abbreviation TEXT
);

-- Door handing: the parameter (Name) of a category's elements that gets L or R.
CREATE TABLE SwingAlias (
  SwingAlias_Id INTEGER PRIMARY KEY AUTOINCREMENT,
  Components_Id INTEGER NOT NULL,
  Name          TEXT,
  L             TEXT,
  R             TEXT
);

CREATE TABLE ConfigSettings (
  ConfigSettings_Key   TEXT PRIMARY KEY,
  ConfigSettings_Value TEXT
);
-- The database version: equal to the add-in's CurrentDatabaseVersion setting.
INSERT INTO ConfigSettings (ConfigSettings_Key, ConfigSettings_Value) VALUES ('addin_version', '2022.2');
