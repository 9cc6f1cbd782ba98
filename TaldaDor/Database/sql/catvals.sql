-- The catvals (lookup) database in its plainest form: the code tables of prompted items, the
-- histology and site lists, counties by state, and one surgery code table whose rowtype tells
-- title (1), headings (2), notes (3), codes (4) and footnotes (5).
-- Make the file with: sqlite3 catvals.db < catvals.sql
CREATE TABLE SexCodes ([value] TEXT, label TEXT);
INSERT INTO SexCodes VALUES ('1', 'Male'), ('2', 'Female'), ('3', 'Other (hermaphrodite)'), ('4', 'Transsexual'), ('9', 'Not stated');
CREATE TABLE RaceCodes ([value] TEXT, label TEXT);
INSERT INTO RaceCodes VALUES ('01', 'White'), ('02', 'Black'), ('03', 'American Indian, Aleutian, or Eskimo'), ('04', 'Chinese'), ('99', 'Unknown');
CREATE TABLE Histology3 (Value TEXT, Label TEXT);
INSERT INTO Histology3 VALUES ('8000', 'Neoplasm, malignant'), ('8140', 'Adenocarcinoma, NOS'), ('8500', 'Infiltrating duct carcinoma, NOS'),
  ('8520', 'Lobular carcinoma, NOS'), ('9140', 'Kaposi sarcoma'), ('9421', 'Pilocytic astrocytoma');
CREATE TABLE RPSites (Value TEXT, Label TEXT);
INSERT INTO RPSites VALUES ('C180', 'Cecum'), ('C209', 'Rectum, NOS'), ('C341', 'Upper lobe, lung'), ('C500', 'Nipple'),
  ('C504', 'Upper-outer quadrant of breast'), ('C619', 'Prostate gland'), ('C711', 'Frontal lobe');
CREATE TABLE countytab (CountyNum TEXT, CountyName TEXT, countystate TEXT);
INSERT INTO countytab VALUES ('001', 'Adams', 'WA'), ('033', 'King', 'WA'), ('053', 'Pierce', 'WA'), ('001', 'Baker', 'OR'), ('051', 'Multnomah', 'OR');
CREATE TABLE SurgBreast (rowtype INTEGER, orderno INTEGER, [Value] TEXT, label TEXT);
INSERT INTO SurgBreast VALUES (1, 0, NULL, 'Breast C500-C509'),
  (2, 1, NULL, 'Codes'), (2, 2, NULL, 'Description'),
  (3, 1, NULL, 'Code removal of the primary tumor.'),
  (4, 3, '20', 'Partial mastectomy, NOS'), (4, 1, '00', 'None; no surgery of primary site'), (4, 2, '19', 'Local tumor destruction, NOS'),
  (5, 1, NULL, 'Codes 20-24 remove the gross primary tumor.');
