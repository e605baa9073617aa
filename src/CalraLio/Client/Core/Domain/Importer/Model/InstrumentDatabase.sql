-- Schema of the instrument's SQLite database that SqliteHelper reads.
-- GUIDs are stored as text in the form of Guid.ToString() (lowercase with hyphens), or NULL.
-- DateTime holds .NET ticks (UTC); Blob and BlobData hold the blob's JSV map text.
-- GroupData and Tags also hold the ids that SqliteHelper's ...ByExperimentId and ...ByMeasurementId helpers filter on
-- (NULL in rows copied from a .sql export, whose lines do not carry them).
CREATE TABLE Measurement (
  _id               TEXT PRIMARY KEY NOT NULL,
  AppType           TEXT NOT NULL,
  AppTypeSearchable TEXT,
  BlankId           TEXT,
  Blob              BLOB NOT NULL,
  Concentration     REAL,
  DateTime          INTEGER,
  ExperimentId      TEXT NOT NULL,
  ExperimentSetupId TEXT,
  MeasurementType   TEXT,
  WibStatus         TEXT,
  WibTypes          INTEGER,
  ExperimentName    TEXT,
  BenchSerialNumber TEXT
);
CREATE TABLE Groups (
  _id              TEXT PRIMARY KEY NOT NULL,
  GroupDataId      TEXT,
  GroupId          TEXT,
  GroupKey         TEXT,
  ItemSpecificData TEXT,
  MeasurementId    TEXT
);
CREATE TABLE GroupData (
  _id           TEXT PRIMARY KEY NOT NULL,
  BlobData      TEXT,
  ExperimentId  TEXT,
  MeasurementId TEXT
);
CREATE TABLE Tags (
  _id           TEXT PRIMARY KEY NOT NULL,
  Label         TEXT,
  MeasurementId TEXT,
  Tags          TEXT,
  ExperimentId  TEXT
);
CREATE TABLE ExperimentSetup (
  _id      TEXT PRIMARY KEY NOT NULL,
  AppType  TEXT,
  BlobData TEXT
);
CREATE TABLE ExperimentImport (
  _id        TEXT PRIMARY KEY NOT NULL,
  ImportName TEXT,
  BlobData   TEXT
);
CREATE TABLE Version (
  VersionNum INTEGER
);
