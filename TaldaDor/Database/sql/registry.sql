-- The registry database in its plainest form, in T-SQL: the tables and columns that the
-- program's SQL reads and writes, the configuration rows the jobs read (id counters, the fields
-- of extract 1 for each data use) and sp_Relational_Integrity_Check.
CREATE TABLE patients (
    PatientID int NOT NULL PRIMARY KEY,
    Race1 varchar(2) NULL,
    LastName varchar(40) NULL,
    FirstName varchar(40) NULL
)
GO
CREATE TABLE patients_2 (
    PatientID int NOT NULL PRIMARY KEY,
    Sex varchar(1) NULL
)
GO
CREATE TABLE medicalsum (
    MedrefID int NOT NULL PRIMARY KEY,
    PatientID int NOT NULL,
    FupUnusual varchar(2) NULL,
    DxState varchar(2) NULL,
    DxCounty varchar(3) NULL,
    CensusPovInd varchar(1) NULL,
    AgeDx varchar(3) NULL,
    SeqNumCentr varchar(2) NULL,
    DxDate varchar(8) NULL,
    PSite varchar(4) NULL,
    Lateral varchar(1) NULL,
    Grade varchar(1) NULL,
    TypeRepSrc varchar(1) NULL,
    HistTypeICDO3 varchar(4) NULL,
    BehaviorICDO3 varchar(1) NULL
)
GO
CREATE TABLE medicalsum_2 (
    MedrefID int NOT NULL PRIMARY KEY,
    DateTumUpdated varchar(8) NULL,
    DtTumorRecAvail varchar(8) NULL,
    RegNodPos varchar(2) NULL,
    RegNodExam varchar(2) NULL,
    LVI varchar(1) NULL,
    RxDateSurgery varchar(8) NULL,
    CSTumorSize varchar(3) NULL,
    CSExt varchar(3) NULL,
    CSSizeExtEval varchar(1) NULL,
    CSLymphNodes varchar(3) NULL,
    CSNodesEval varchar(1) NULL,
    CSMetsDx varchar(2) NULL,
    CSMetsEval varchar(1) NULL,
    CSSSF1 varchar(3) NULL,
    CSSSF2 varchar(3) NULL,
    CSSSF3 varchar(3) NULL,
    CSSSF4 varchar(3) NULL,
    CSSSF5 varchar(3) NULL,
    CSSSF6 varchar(3) NULL,
    CSSSF7 varchar(3) NULL,
    CSSSF8 varchar(3) NULL,
    CSSSF9 varchar(3) NULL,
    CSSSF10 varchar(3) NULL,
    CSSSF11 varchar(3) NULL,
    CSSSF12 varchar(3) NULL,
    CSSSF13 varchar(3) NULL,
    CSSSF14 varchar(3) NULL,
    CSSSF15 varchar(3) NULL,
    CSSSF16 varchar(3) NULL,
    CSSSF17 varchar(3) NULL,
    CSSSF18 varchar(3) NULL,
    CSSSF19 varchar(3) NULL,
    CSSSF20 varchar(3) NULL,
    CSSSF21 varchar(3) NULL,
    CSSSF22 varchar(3) NULL,
    CSSSF23 varchar(3) NULL,
    CSSSF24 varchar(3) NULL,
    CSSSF25 varchar(3) NULL,
    CSVerInputOrig varchar(6) NULL,
    CSVerDerived varchar(6) NULL,
    CSVerInputCurrent varchar(6) NULL,
    DerivedAJCC6T varchar(2) NULL,
    DerivedAJCC6TDes varchar(1) NULL,
    DerivedAJCC6N varchar(2) NULL,
    DerivedAJCC6NDes varchar(1) NULL,
    DerivedAJCC6M varchar(2) NULL,
    DerivedAJCC6MDes varchar(1) NULL,
    DerivedAJCC6StGrp varchar(2) NULL,
    DerivedSS1977 varchar(1) NULL,
    DerivedSS2000 varchar(1) NULL,
    DerivedTNMFlag varchar(1) NULL,
    DerivedSS77Flag varchar(1) NULL,
    DerivedSS2000Flag varchar(1) NULL,
    DerivedAJCC7T varchar(3) NULL,
    DerivedAJCC7TDes varchar(1) NULL,
    DerivedAJCC7N varchar(3) NULL,
    DerivedAJCC7NDes varchar(1) NULL,
    DerivedAJCC7M varchar(3) NULL,
    DerivedAJCC7MDes varchar(1) NULL,
    DerivedAJCC7StGrp varchar(3) NULL
)
GO
CREATE TABLE medicalsum_3 (
    MedrefID int NOT NULL PRIMARY KEY
)
GO
CREATE TABLE abstracts (
    AbsrefID int NOT NULL PRIMARY KEY,
    PatientID int NULL,
    MedrefID int NULL,
    Status1 int NULL,
    Status2 int NULL,
    Status3 int NULL,
    StatusDate2 varchar(8) NULL,
    StatusDate3 varchar(8) NULL,
    LastName varchar(40) NULL,
    FirstName varchar(40) NULL,
    RepHosp varchar(10) NULL,
    DxState varchar(2) NULL,
    DxCounty varchar(3) NULL,
    SeqNumCentr varchar(2) NULL,
    DxDate varchar(8) NULL,
    PSite varchar(4) NULL,
    Lateral varchar(1) NULL,
    HistTypeICDO3 varchar(4) NULL,
    BehaviorICDO3 varchar(1) NULL
)
GO
CREATE TABLE abstracts_2 (
    AbsrefID int NOT NULL PRIMARY KEY,
    Race1 varchar(2) NULL,
    Sex varchar(1) NULL,
    AgeDx varchar(3) NULL,
    Grade varchar(1) NULL,
    TypeRepSrc varchar(1) NULL
)
GO
CREATE TABLE abstracts_3 (
    AbsrefID int NOT NULL PRIMARY KEY,
    RegNodPos varchar(2) NULL,
    RegNodExam varchar(2) NULL,
    LVI varchar(1) NULL,
    RxDateSurgery varchar(8) NULL
)
GO
CREATE TABLE abstracts_4 (
    AbsrefID int NOT NULL PRIMARY KEY,
    CSTumorSize varchar(3) NULL,
    CSExt varchar(3) NULL,
    CSSizeExtEval varchar(1) NULL,
    CSLymphNodes varchar(3) NULL,
    CSNodesEval varchar(1) NULL,
    CSMetsDx varchar(2) NULL,
    CSMetsEval varchar(1) NULL,
    CSSSF1 varchar(3) NULL,
    CSSSF2 varchar(3) NULL,
    CSSSF3 varchar(3) NULL,
    CSSSF4 varchar(3) NULL,
    CSSSF5 varchar(3) NULL,
    CSSSF6 varchar(3) NULL,
    CSSSF7 varchar(3) NULL,
    CSSSF8 varchar(3) NULL,
    CSSSF9 varchar(3) NULL,
    CSSSF10 varchar(3) NULL,
    CSSSF11 varchar(3) NULL,
    CSSSF12 varchar(3) NULL,
    CSSSF13 varchar(3) NULL,
    CSSSF14 varchar(3) NULL,
    CSSSF15 varchar(3) NULL,
    CSSSF16 varchar(3) NULL,
    CSSSF17 varchar(3) NULL,
    CSSSF18 varchar(3) NULL,
    CSSSF19 varchar(3) NULL,
    CSSSF20 varchar(3) NULL,
    CSSSF21 varchar(3) NULL,
    CSSSF22 varchar(3) NULL,
    CSSSF23 varchar(3) NULL,
    CSSSF24 varchar(3) NULL,
    CSSSF25 varchar(3) NULL,
    CSVerInputOrig varchar(6) NULL,
    CSVerDerived varchar(6) NULL,
    CSVerInputCurrent varchar(6) NULL
)
GO
CREATE TABLE baseids (
    baseidname varchar(30) NOT NULL PRIMARY KEY,
    baseid int NOT NULL
)
GO
INSERT INTO baseids (baseidname, baseid) VALUES ('medicalsum', 0), ('ExtractID', 1)
GO
CREATE TABLE Users (
    UserID varchar(10) NOT NULL PRIMARY KEY,
    Password varchar(10) NOT NULL,
    Name varchar(50) NULL,
    UserType int NULL,
    Admin int NOT NULL,
    Editor int NOT NULL,
    Viewer int NOT NULL,
    Linker int NOT NULL,
    LogonStatus int NOT NULL,
    DBExclusiveUse int NOT NULL,
    TableEditor int NOT NULL
)
GO
CREATE TABLE ExtractID (
    ExtractID int NOT NULL PRIMARY KEY,
    ExtractName varchar(50) NOT NULL,
    RowSelection varchar(4000) NULL,
    RecordSource varchar(1) NULL,
    OutputType varchar(1) NULL,
    WhereTables varchar(4000) NULL,
    FieldsTables varchar(4000) NULL,
    SQLStmt varchar(4000) NOT NULL,
    Editor varchar(10) NULL,
    Delimiter varchar(5) NULL
)
GO
CREATE TABLE ExtractFields (
    ExtractID int NOT NULL,
    Field int NOT NULL,
    Type int NULL,
    Seq int NULL,
    OrderBy int NULL
)
GO
INSERT INTO ExtractID (ExtractID, ExtractName, RowSelection, RecordSource, OutputType, WhereTables, FieldsTables, SQLStmt, Editor, Delimiter)
VALUES (1, 'NPCR Call for Data', '', 'C', 'A', 'Medicalsum', 'Medicalsum', 'SELECT * FROM Medicalsum', 'admin', NULL)
GO
-- Extract 1's fields for data use 1 (NPCR), then the same fields for data uses 2 to 4 (CER).
INSERT INTO ExtractFields (ExtractID, Field, Type, Seq, OrderBy) VALUES
    (1, 20, 1, 1, -1),
    (1, 80, 1, 2, -1),
    (1, 90, 1, 3, -1),
    (1, 145, 1, 4, -1),
    (1, 160, 1, 5, -1),
    (1, 220, 1, 6, -1),
    (1, 230, 1, 7, -1),
    (1, 380, 1, 8, -1),
    (1, 390, 1, 9, -1),
    (1, 400, 1, 10, -1),
    (1, 410, 1, 11, -1),
    (1, 440, 1, 12, -1),
    (1, 500, 1, 13, -1),
    (1, 522, 1, 14, -1),
    (1, 523, 1, 15, -1),
    (1, 820, 1, 16, -1),
    (1, 830, 1, 17, -1),
    (1, 1182, 1, 18, -1),
    (1, 1200, 1, 19, -1),
    (1, 2800, 1, 20, -1),
    (1, 2810, 1, 21, -1),
    (1, 2820, 1, 22, -1),
    (1, 2830, 1, 23, -1),
    (1, 2840, 1, 24, -1),
    (1, 2850, 1, 25, -1),
    (1, 2860, 1, 26, -1),
    (1, 2880, 1, 27, -1),
    (1, 2890, 1, 28, -1),
    (1, 2900, 1, 29, -1),
    (1, 2910, 1, 30, -1),
    (1, 2920, 1, 31, -1),
    (1, 2930, 1, 32, -1),
    (1, 2861, 1, 33, -1),
    (1, 2862, 1, 34, -1),
    (1, 2863, 1, 35, -1),
    (1, 2864, 1, 36, -1),
    (1, 2865, 1, 37, -1),
    (1, 2866, 1, 38, -1),
    (1, 2867, 1, 39, -1),
    (1, 2868, 1, 40, -1),
    (1, 2869, 1, 41, -1),
    (1, 2870, 1, 42, -1),
    (1, 2871, 1, 43, -1),
    (1, 2872, 1, 44, -1),
    (1, 2873, 1, 45, -1),
    (1, 2874, 1, 46, -1),
    (1, 2875, 1, 47, -1),
    (1, 2876, 1, 48, -1),
    (1, 2877, 1, 49, -1),
    (1, 2878, 1, 50, -1),
    (1, 2879, 1, 51, -1),
    (1, 2935, 1, 52, -1),
    (1, 2936, 1, 53, -1),
    (1, 2937, 1, 54, -1),
    (1, 2940, 1, 55, -1),
    (1, 2950, 1, 56, -1),
    (1, 2960, 1, 57, -1),
    (1, 2970, 1, 58, -1),
    (1, 2980, 1, 59, -1),
    (1, 2990, 1, 60, -1),
    (1, 3000, 1, 61, -1),
    (1, 3010, 1, 62, -1),
    (1, 3020, 1, 63, -1),
    (1, 3030, 1, 64, -1),
    (1, 3040, 1, 65, -1),
    (1, 3050, 1, 66, -1),
    (1, 3400, 1, 67, -1),
    (1, 3402, 1, 68, -1),
    (1, 3410, 1, 69, -1),
    (1, 3412, 1, 70, -1),
    (1, 3420, 1, 71, -1),
    (1, 3422, 1, 72, -1),
    (1, 3430, 1, 73, -1),
    (1, 2230, 1, 74, -1)
GO
INSERT INTO ExtractFields (ExtractID, Field, Type, Seq, OrderBy) SELECT ExtractID, Field, 2, Seq, OrderBy FROM ExtractFields WHERE ExtractID = 1 AND Type = 1
GO
INSERT INTO ExtractFields (ExtractID, Field, Type, Seq, OrderBy) SELECT ExtractID, Field, 3, Seq, OrderBy FROM ExtractFields WHERE ExtractID = 1 AND Type = 1
GO
INSERT INTO ExtractFields (ExtractID, Field, Type, Seq, OrderBy) SELECT ExtractID, Field, 4, Seq, OrderBy FROM ExtractFields WHERE ExtractID = 1 AND Type = 1
GO
CREATE TABLE DisplayTypes (
    DisplayID int NOT NULL PRIMARY KEY,
    DisplayName varchar(50) NOT NULL
)
GO
CREATE TABLE DisplaySections (
    SectionID int IDENTITY(1,1) PRIMARY KEY,
    SectionName varchar(50) NOT NULL,
    SortOrder int NULL
)
GO
CREATE TABLE DisplayFields (
    DisplayID int NOT NULL,
    NAACCR_Item_No int NOT NULL,
    FieldSequence int NULL,
    Protected bit NOT NULL,
    Invisible bit NOT NULL,
    Label varchar(50) NULL,
    SectionId int NULL
)
GO
CREATE TABLE EditConfigExceptions (
    configid int NOT NULL,
    editname varchar(100) NOT NULL,
    noskip bit NULL,
    suppress bit NULL,
    skipempty bit NULL,
    skipfail bit NULL,
    suppresswarn bit NULL
)
GO
-- The site-specific factors of each schema that the CER extracts leave out.
CREATE TABLE CER_EXTRACT_CSSSF (
    SchemaName varchar(30) NOT NULL,
    CSSSF int NOT NULL,
    Include bit NOT NULL
)
GO
INSERT INTO CER_EXTRACT_CSSSF (SchemaName, CSSSF, Include) VALUES
    ('KaposiSarcoma', 2880, 0), ('Lymphoma', 2880, 0), ('LymphomaOcularAdnexa', 2880, 0), ('SkinEyelid', 2865, 0),
    ('MerkelCellPenis', 2876, 0), ('MerkelCellScrotum', 2876, 0), ('MerkelCellSkin', 2876, 0), ('MerkelCellVulva', 2876, 0)
GO
-- The orphan rows: tumors without their patient, abstracts whose patient or tumor is missing,
-- and patients without a tumor.
CREATE PROCEDURE sp_Relational_Integrity_Check AS
SELECT m.MedrefID, m.PatientID FROM medicalsum m LEFT JOIN patients p ON p.PatientID = m.PatientID WHERE p.PatientID IS NULL;
SELECT a.AbsrefID, a.PatientID FROM abstracts a LEFT JOIN patients p ON p.PatientID = a.PatientID WHERE a.PatientID > 0 AND p.PatientID IS NULL;
SELECT a.AbsrefID, a.MedrefID FROM abstracts a LEFT JOIN medicalsum m ON m.MedrefID = a.MedrefID WHERE a.MedrefID > 0 AND m.MedrefID IS NULL;
SELECT p.PatientID FROM patients p LEFT JOIN medicalsum m ON m.PatientID = p.PatientID WHERE m.MedrefID IS NULL
GO
