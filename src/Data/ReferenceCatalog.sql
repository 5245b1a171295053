-- Schema of the reference catalogue Data/ReferenceCatalog.accdb: the tables and the columns that
-- the program reads or writes. Written so that it also runs on SQLite (the stand-in in stubs/):
-- text compares case-insensitively as in Access, Yes/No columns hold 1 for Yes.

CREATE TABLE tblLibraries (
    LibraryID INTEGER PRIMARY KEY,
    LibraryKey TEXT COLLATE NOCASE,
    LibraryName TEXT COLLATE NOCASE,
    LibraryPfad TEXT COLLATE NOCASE,
    Laufwerk TEXT COLLATE NOCASE,
    HatNICNT INTEGER,
    AnzahlPatchesGesamt INTEGER,
    AnzahlInstrumente INTEGER,
    AnzahlMultis INTEGER,
    AnzahlBaenke INTEGER,
    AnzahlSnapshots INTEGER,
    LetzterScan DATETIME
);

CREATE TABLE tblPatches (
    PatchID INTEGER PRIMARY KEY,
    LibraryID INTEGER,
    PatchName TEXT COLLATE NOCASE,
    PatchTyp TEXT COLLATE NOCASE,
    PatchPfad TEXT COLLATE NOCASE,
    RelativerPfad TEXT COLLATE NOCASE,
    PatchOrdner TEXT COLLATE NOCASE
);

CREATE TABLE tblAttribute (
    AttributID INTEGER PRIMARY KEY,
    Kategorie TEXT COLLATE NOCASE,
    AttributeName TEXT COLLATE NOCASE
);

CREATE TABLE tblPatchAttribute (
    PatchID INTEGER,
    AttributID INTEGER,
    Quelle TEXT COLLATE NOCASE,
    Sicherheit INTEGER,
    Bestaetigt INTEGER
);

CREATE TABLE tblMusikprofilGewichtung (
    Musiktyp TEXT COLLATE NOCASE,
    Kategorie TEXT COLLATE NOCASE,
    AttributeName TEXT COLLATE NOCASE,
    Gewicht INTEGER,
    Aktiv INTEGER
);

CREATE TABLE tblSchluesselwoerter (
    Prioritaet INTEGER
);

CREATE TABLE impLibraries (
    ID INTEGER PRIMARY KEY,
    LibraryKey TEXT COLLATE NOCASE,
    LibraryName TEXT COLLATE NOCASE,
    LibraryPfad TEXT COLLATE NOCASE,
    Laufwerk TEXT COLLATE NOCASE,
    HatNICNT INTEGER,
    AnzahlPatchesGesamt INTEGER,
    Erkennungsstatus TEXT COLLATE NOCASE
);

CREATE TABLE impPatches (
    ID INTEGER PRIMARY KEY,
    PatchKey TEXT COLLATE NOCASE,
    LibraryKey TEXT COLLATE NOCASE,
    LibraryName TEXT COLLATE NOCASE,
    LibraryPfad TEXT COLLATE NOCASE,
    PatchName TEXT COLLATE NOCASE,
    PatchTyp TEXT COLLATE NOCASE,
    PatchPfad TEXT COLLATE NOCASE,
    PatchDateiname TEXT COLLATE NOCASE,
    RelativerPfad TEXT COLLATE NOCASE,
    Dateiendung TEXT COLLATE NOCASE
);

CREATE TABLE Soundwerk_Libraries_und_Patches (
    ID INTEGER PRIMARY KEY,
    LibraryName TEXT COLLATE NOCASE,
    LibraryPfad TEXT COLLATE NOCASE,
    PatchName TEXT COLLATE NOCASE,
    PatchTyp TEXT COLLATE NOCASE,
    PatchPfad TEXT COLLATE NOCASE,
    Dateiendung TEXT COLLATE NOCASE,
    PatchGefunden TEXT COLLATE NOCASE
);
