-- X-RAY batch-upload database (SQLite): the file named by the BatchUploadDBDirectory setting.
-- Pipeline.CreateBIMImportToLocal writes an export here instead of posting it to Pipeline
-- (AutoUploadPipeline off), through the managers in PipelineAPI/DataAccess.
-- Create it with: sqlite3 <file> < PipelineBatchUpload.sql

CREATE TABLE BIMImport (
  BIMImport_Id           INTEGER PRIMARY KEY,
  BIMImportAssetType_Id  INTEGER,
  BIMImportSourceType_Id INTEGER,
  BIMImportType_Id       INTEGER,
  BIMImport_AssetId      INTEGER,
  BIMImport_Name         TEXT,
  BIMImport_ImportDate   TEXT,
  SourceTypes_Id         TEXT
);

CREATE TABLE BIMImportConfig (
  BIMImportConfig_Id          INTEGER PRIMARY KEY,
  BIMImport_Id                INTEGER,
  BIMImportConfig_Name        TEXT,
  BIMImportConfig_Code        TEXT,
  BIMImportConfig_Description TEXT
);

CREATE TABLE BIMImportOption (
  BIMImportOption_Id           INTEGER PRIMARY KEY,
  BIMImport_Id                 INTEGER,
  BIMImportOption_Name         TEXT,
  BIMImportOption_Abbreviation TEXT,
  BIMImportOption_Code         TEXT,
  BIMImportOption_Condition    TEXT,
  BIMImportConfig_Id           INTEGER,
  BIMImportOption_IsImported   TEXT,
  BIMImportOption_Description  TEXT
);

CREATE TABLE BIMImportProduct (
  BIMImportProduct_Id           INTEGER PRIMARY KEY,
  BIMImport_Id                  INTEGER,
  BIMImportProduct_Name         TEXT,
  BIMImportProduct_Description  TEXT,
  BIMImportProduct_Level        TEXT,
  BIMImportProduct_SKU          TEXT,
  BIMImportProduct_Unit         TEXT,
  BIMImportProduct_Quantity     NUMERIC,
  BIMImportProduct_Use          TEXT,
  BIMImportProduct_Phase        TEXT,
  BIMImportProduct_Style        TEXT,
  BIMImportConfig_Id            INTEGER,
  BIMImportOption_Id            INTEGER,
  BIMImportProduct_Manufacturer TEXT
);

CREATE TABLE BIMImportProductElementIds (
  BIMImportProductElementIds_Id    INTEGER PRIMARY KEY,
  BIMImportProduct_Id              INTEGER,
  BIMImportProductElementIds_Value TEXT
);

CREATE TABLE BIMImportParameter (
  BIMImportParameter_Id    INTEGER PRIMARY KEY,
  BIMImportProduct_Id      INTEGER,
  BIMImportParameter_Name  TEXT,
  BIMImportParameter_Value TEXT
);
