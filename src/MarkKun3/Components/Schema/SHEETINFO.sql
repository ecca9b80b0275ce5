-- Schema of Components/SHEETINFO.SSDATA, the sheet layouts the program ships. The program copies it
-- over the user's copy on every start (MainModel.SetSheetInfoConnectionStringOnWindowLoaded) and
-- reads it through src/CommonXDAO/Queries/SheetInfoQuery.sssetting. The build (target
-- MakeSsdataTemplates in MarkKun3.csproj) runs this script on an empty SQLite file.
-- The layout tables have the columns CreateCustomSheetInfoDataSet (Core) fills for custom sheets.
-- Groups, CorrectGroup, ColumnError, ColumnErrorOption, IsUsed and ScannedDataPage hold each sheet's
-- rows for the tables of the same name in SCANNEDDATABOOK.SSDATA (same columns; sheetID names the sheet).
-- One sheet layout ships: its rows stand at the end of this file.

CREATE TABLE Sheet (
	ID INTEGER PRIMARY KEY,
	type TEXT,
	model TEXT,
	class TEXT,
	sheetPageCount INTEGER,
	sheetSideCount INTEGER
);
CREATE TABLE SheetPage (
	ID INTEGER PRIMARY KEY,
	sheetID INTEGER,
	isFaceSide TEXT,
	size TEXT,
	width REAL,
	height REAL,
	sheetAngle INTEGER,
	identifier TEXT,
	identifierID INTEGER,
	pageNumber INTEGER
);
CREATE TABLE MarkCategory (
	ID INTEGER PRIMARY KEY,
	markCategoryName TEXT,
	displayName TEXT,
	sheetPageID INTEGER,
	readType INTEGER,
	orderNumber INTEGER,
	markFormat TEXT,
	markFormatOld TEXT,
	correctType INTEGER,
	correctTypeMatrix TEXT,
	insertZero TEXT,
	zero TEXT,
	foreColor TEXT,
	markGroupName TEXT,
	markGroupType INTEGER,
	markGroupTypeName TEXT
);
CREATE TABLE MarkArea (
	ID INTEGER PRIMARY KEY,
	markCategoryId INTEGER,
	markAreaName TEXT,
	displayName TEXT,
	orderNumber INTEGER,
	hasBackGroundColor TEXT,
	valueType INTEGER
);
CREATE TABLE MarkUnit (
	ID INTEGER PRIMARY KEY,
	markAreaId INTEGER,
	x REAL,
	y REAL,
	width REAL,
	height REAL,
	markValue TEXT,
	hasBackGroundColor TEXT,
	orderNumber INTEGER,
	type INTEGER
);
CREATE TABLE Part (
	ID INTEGER PRIMARY KEY,
	angle INTEGER,
	X REAL,
	Y REAL,
	width REAL,
	height REAL,
	dispX INTEGER,
	dispY INTEGER,
	dispWidth INTEGER,
	dispHeight INTEGER
);
CREATE TABLE Map_SheetPage_AdjustPoint (
	sheetPageID INTEGER NOT NULL,
	adjustPointID INTEGER NOT NULL,
	PRIMARY KEY (sheetPageID, adjustPointID)
);
CREATE TABLE AdjustPoint (
	ID INTEGER PRIMARY KEY,
	x REAL,
	y REAL,
	width REAL,
	height REAL
);
CREATE TABLE Map_MarkCategory_Part (
	markCategoryId INTEGER NOT NULL,
	partId INTEGER NOT NULL,
	orderNumber INTEGER,
	PRIMARY KEY (markCategoryId, partId)
);
CREATE TABLE Identifier (
	ID INTEGER PRIMARY KEY,
	orientation INTEGER,
	x REAL,
	y REAL,
	width REAL,
	height REAL,
	barCount INTEGER,
	difference REAL
);
CREATE TABLE OptionValue (
	optionValueID INTEGER PRIMARY KEY,
	attribute INTEGER,
	targetID INTEGER,
	optionName TEXT,
	optionValue TEXT
);
CREATE TABLE CategoryScoreArea (
	ID INTEGER PRIMARY KEY,
	sheetPageID INTEGER,
	x REAL,
	y REAL,
	width REAL,
	height REAL,
	direction INTEGER,
	type INTEGER,
	itemWrap INTEGER,
	aligment INTEGER,
	categoryNumber INTEGER,
	orderNumber INTEGER
);
CREATE TABLE "MarkCategory_Barcode_NW-7" (
	ID INTEGER PRIMARY KEY,
	markCategoryId INTEGER,
	startString TEXT,
	endString TEXT,
	decordedStringLength INTEGER
);
CREATE TABLE MarkCategory_Tesseract (
	ID INTEGER PRIMARY KEY,
	markCategoryId INTEGER,
	language TEXT,
	whitelist TEXT,
	blacklist TEXT
);
CREATE TABLE MarkCategory_QRcode (
	ID INTEGER PRIMARY KEY,
	markCategoryId INTEGER,
	decordedStringLength INTEGER
);
CREATE TABLE MarkCategory_Description (
	ID INTEGER PRIMARY KEY,
	markCategoryId INTEGER,
	markCategoryDisplayName TEXT,
	text TEXT
);
CREATE TABLE DrawSetting (
	ID INTEGER PRIMARY KEY,
	sheetID INTEGER,
	optionName TEXT,
	optionValue TEXT
);
CREATE TABLE MapGroupMarkCategory (
	sheetID INTEGER,
	groupID INTEGER NOT NULL,
	markCategoryID INTEGER NOT NULL,
	PRIMARY KEY (groupID, markCategoryID)
);
CREATE TABLE DrawArea (
	ID INTEGER PRIMARY KEY,
	sheetType TEXT,
	pageNumber INTEGER,
	X REAL,
	Y REAL,
	width REAL,
	height REAL,
	text TEXT
);
CREATE TABLE ScannedDataPage (
	scannedDataPageID INTEGER PRIMARY KEY,
	sheetID INTEGER,
	sheetType TEXT,
	identifierValue TEXT,
	pageNumber INTEGER,
	pageCount INTEGER,
	width REAL,
	height REAL,
	angle INTEGER
);
CREATE TABLE Groups (
	groupID INTEGER PRIMARY KEY,
	scannedDataPageID INTEGER,
	sheetID INTEGER,
	displayName TEXT,
	markCategoryDisplayName TEXT,
	markGroupName TEXT,
	markGroupType INTEGER,
	readType INTEGER,
	correctType INTEGER,
	correctGroupID INTEGER,
	orderNumber INTEGER,
	isKey TEXT
);
CREATE TABLE CorrectGroup (
	correctGroupID INTEGER PRIMARY KEY,
	sheetID INTEGER,
	correctType INTEGER,
	displayName TEXT,
	orderNumber INTEGER,
	isKey TEXT
);
CREATE TABLE ColumnError (
	columnErrorID INTEGER PRIMARY KEY,
	sheetID INTEGER,
	targetType INTEGER,
	targetID INTEGER,
	markErrorType INTEGER,
	orderNumber INTEGER,
	checkError INTEGER
);
CREATE TABLE ColumnErrorOption (
	columnErrorOptionID INTEGER PRIMARY KEY,
	sheetID INTEGER,
	columnErrorID INTEGER,
	optionName TEXT,
	optionValue TEXT
);
CREATE TABLE IsUsed (
	isUsedID INTEGER PRIMARY KEY,
	sheetID INTEGER,
	attribute INTEGER,
	targetID INTEGER,
	isUsed TEXT,
	IsDefault TEXT
);

-- The shipped sheet "A4-5Q": one A4 page (210 x 297 mm, portrait; all positions in mm from the
-- page's top left corner, x to the right, y down), a four-digit student number (番号), five
-- questions (問1..問5) of four choices, single mark each, and a subject (科目) of three, one mark.
-- README ("The shipped sheet") draws it.
-- It carries no per-test rows (ScannedDataPage, Groups, ...): with none, a test's groups, correct
-- groups and checks are made anew for each test from the layout (ScannedDataDefaultValueSetterBL).
INSERT INTO Sheet VALUES (1, 'A4-5Q', '', '', 1, 1);
-- SHEET_APP 1: a sheet of this application (the test window lists it). 番号 (category 1) takes
-- four digits, no fewer and no more (the data check's digit check).
INSERT INTO OptionValue VALUES (1, 65536, 1, 'SHEET_APP', '1'), (2, 4, 1, 'minDigit', '4'), (3, 4, 1, 'maxDigit', '4');
-- freeFormat FALSE: not a free-format sheet (the file import of answers and points and the test
-- copy read it for every sheet).
INSERT INTO OptionValue VALUES (4, 65536, 1, 'freeFormat', 'FALSE');
-- kamokuType: the subjects a test of this sheet in an exam is given (the test window's list, comma
-- separated), the mark values of 科目; an exam's sort sends a sheet to the test of the subject marked.
INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (65536, 1, 'kamokuType', '国語,数学,英語');
-- 科目 (category 7) reads a subject's name, two characters, or nothing (a plain test leaves it
-- blank): the data check's digit check counts characters.
INSERT INTO OptionValue (attribute, targetID, optionName, optionValue) VALUES (4, 7, 'minDigit', '0'), (4, 7, 'maxDigit', '2');
INSERT INTO SheetPage VALUES (1, 1, 'True', 'A4', 210, 297, 0, '1101', 1, 1);
-- Identifier: four bars 3 x 5 mm, 6 mm apart along x from (95, 10); black = 1, so 1101 is bars at
-- x 95, 101 and 113 and none at 107.
INSERT INTO Identifier VALUES (1, 1, 95, 10, 3, 5, 4, 6);
-- Adjust points: four black squares 5 x 5 mm at the corners.
INSERT INTO AdjustPoint VALUES (1, 10, 10, 5, 5), (2, 195, 10, 5, 5), (3, 10, 282, 5, 5), (4, 195, 282, 5, 5);
INSERT INTO Map_SheetPage_AdjustPoint VALUES (1, 1), (1, 2), (1, 3), (1, 4);
-- 番号 (markGroupType 1, the key), the questions (2, answers; one group, 回答) and 科目 (16385: a key,
-- 1, with 0x4000, no duplicate check of its own); text-box correction (correctType 1).
INSERT INTO MarkCategory VALUES
	(1, '番号', '番号', 1, 0, 1, '', '', 1, '', 'False', 'False', '#000000', '番号', 1, ''),
	(2, '問1', '問1', 1, 0, 2, '', '', 1, '', 'False', 'False', '#000000', '回答', 2, ''),
	(3, '問2', '問2', 1, 0, 3, '', '', 1, '', 'False', 'False', '#000000', '回答', 2, ''),
	(4, '問3', '問3', 1, 0, 4, '', '', 1, '', 'False', 'False', '#000000', '回答', 2, ''),
	(5, '問4', '問4', 1, 0, 5, '', '', 1, '', 'False', 'False', '#000000', '回答', 2, ''),
	(6, '問5', '問5', 1, 0, 6, '', '', 1, '', 'False', 'False', '#000000', '回答', 2, ''),
	(7, '科目', '科目', 1, 0, 7, '', '', 1, '', 'False', 'False', '#000000', '科目', 16385, '');
-- 番号: one column a digit (areas 1..4, thousands to units), x 30, 38, 46, 54; 問q and 科目: one row.
INSERT INTO MarkArea VALUES
	(1, 1, '1', '1', 1, 'False', 1),
	(2, 1, '2', '2', 2, 'False', 1),
	(3, 1, '3', '3', 3, 'False', 1),
	(4, 1, '4', '4', 4, 'False', 1),
	(5, 2, '1', '1', 1, 'False', 1),
	(6, 3, '1', '1', 1, 'False', 1),
	(7, 4, '1', '1', 1, 'False', 1),
	(8, 5, '1', '1', 1, 'False', 1),
	(9, 6, '1', '1', 1, 'False', 1),
	(10, 7, '1', '1', 1, 'False', 1);
-- Ovals 5 x 3 mm. 番号: digit v of column d at x 30 + 8 (d - 1), y 40 + 5 v.
INSERT INTO MarkUnit VALUES
	(1, 1, 30, 40, 5, 3, '0', 'False', 1, 2), (2, 1, 30, 45, 5, 3, '1', 'False', 2, 2), (3, 1, 30, 50, 5, 3, '2', 'False', 3, 2), (4, 1, 30, 55, 5, 3, '3', 'False', 4, 2), (5, 1, 30, 60, 5, 3, '4', 'False', 5, 2), (6, 1, 30, 65, 5, 3, '5', 'False', 6, 2), (7, 1, 30, 70, 5, 3, '6', 'False', 7, 2), (8, 1, 30, 75, 5, 3, '7', 'False', 8, 2), (9, 1, 30, 80, 5, 3, '8', 'False', 9, 2), (10, 1, 30, 85, 5, 3, '9', 'False', 10, 2),
	(11, 2, 38, 40, 5, 3, '0', 'False', 1, 2), (12, 2, 38, 45, 5, 3, '1', 'False', 2, 2), (13, 2, 38, 50, 5, 3, '2', 'False', 3, 2), (14, 2, 38, 55, 5, 3, '3', 'False', 4, 2), (15, 2, 38, 60, 5, 3, '4', 'False', 5, 2), (16, 2, 38, 65, 5, 3, '5', 'False', 6, 2), (17, 2, 38, 70, 5, 3, '6', 'False', 7, 2), (18, 2, 38, 75, 5, 3, '7', 'False', 8, 2), (19, 2, 38, 80, 5, 3, '8', 'False', 9, 2), (20, 2, 38, 85, 5, 3, '9', 'False', 10, 2),
	(21, 3, 46, 40, 5, 3, '0', 'False', 1, 2), (22, 3, 46, 45, 5, 3, '1', 'False', 2, 2), (23, 3, 46, 50, 5, 3, '2', 'False', 3, 2), (24, 3, 46, 55, 5, 3, '3', 'False', 4, 2), (25, 3, 46, 60, 5, 3, '4', 'False', 5, 2), (26, 3, 46, 65, 5, 3, '5', 'False', 6, 2), (27, 3, 46, 70, 5, 3, '6', 'False', 7, 2), (28, 3, 46, 75, 5, 3, '7', 'False', 8, 2), (29, 3, 46, 80, 5, 3, '8', 'False', 9, 2), (30, 3, 46, 85, 5, 3, '9', 'False', 10, 2),
	(31, 4, 54, 40, 5, 3, '0', 'False', 1, 2), (32, 4, 54, 45, 5, 3, '1', 'False', 2, 2), (33, 4, 54, 50, 5, 3, '2', 'False', 3, 2), (34, 4, 54, 55, 5, 3, '3', 'False', 4, 2), (35, 4, 54, 60, 5, 3, '4', 'False', 5, 2), (36, 4, 54, 65, 5, 3, '5', 'False', 6, 2), (37, 4, 54, 70, 5, 3, '6', 'False', 7, 2), (38, 4, 54, 75, 5, 3, '7', 'False', 8, 2), (39, 4, 54, 80, 5, 3, '8', 'False', 9, 2), (40, 4, 54, 85, 5, 3, '9', 'False', 10, 2);
-- 問q: choice c at x 30 + 10 (c - 1), y 110 + 10 (q - 1).
INSERT INTO MarkUnit VALUES
	(41, 5, 30, 110, 5, 3, '1', 'False', 1, 2), (42, 5, 40, 110, 5, 3, '2', 'False', 2, 2), (43, 5, 50, 110, 5, 3, '3', 'False', 3, 2), (44, 5, 60, 110, 5, 3, '4', 'False', 4, 2),
	(45, 6, 30, 120, 5, 3, '1', 'False', 1, 2), (46, 6, 40, 120, 5, 3, '2', 'False', 2, 2), (47, 6, 50, 120, 5, 3, '3', 'False', 3, 2), (48, 6, 60, 120, 5, 3, '4', 'False', 4, 2),
	(49, 7, 30, 130, 5, 3, '1', 'False', 1, 2), (50, 7, 40, 130, 5, 3, '2', 'False', 2, 2), (51, 7, 50, 130, 5, 3, '3', 'False', 3, 2), (52, 7, 60, 130, 5, 3, '4', 'False', 4, 2),
	(53, 8, 30, 140, 5, 3, '1', 'False', 1, 2), (54, 8, 40, 140, 5, 3, '2', 'False', 2, 2), (55, 8, 50, 140, 5, 3, '3', 'False', 3, 2), (56, 8, 60, 140, 5, 3, '4', 'False', 4, 2),
	(57, 9, 30, 150, 5, 3, '1', 'False', 1, 2), (58, 9, 40, 150, 5, 3, '2', 'False', 2, 2), (59, 9, 50, 150, 5, 3, '3', 'False', 3, 2), (60, 9, 60, 150, 5, 3, '4', 'False', 4, 2);
-- 科目: subject s (国語, 数学, 英語) at x 100 + 10 (s - 1), y 40.
INSERT INTO MarkUnit VALUES
	(61, 10, 100, 40, 5, 3, '国語', 'False', 1, 2), (62, 10, 110, 40, 5, 3, '数学', 'False', 2, 2), (63, 10, 120, 40, 5, 3, '英語', 'False', 3, 2);
-- The part of the page the data check shows for each item (shown at 4 pixels a mm), 30 pixels
-- down: the correction form's text box stands above it.
INSERT INTO Part VALUES (1, 0, 25, 35, 40, 56, 0, 30, 160, 224), (2, 0, 25, 107, 45, 9, 0, 30, 180, 36), (3, 0, 25, 117, 45, 9, 0, 30, 180, 36), (4, 0, 25, 127, 45, 9, 0, 30, 180, 36), (5, 0, 25, 137, 45, 9, 0, 30, 180, 36), (6, 0, 25, 147, 45, 9, 0, 30, 180, 36), (7, 0, 95, 37, 35, 9, 0, 30, 140, 36);
INSERT INTO Map_MarkCategory_Part VALUES (1, 1, 1), (2, 2, 1), (3, 3, 1), (4, 4, 1), (5, 5, 1), (6, 6, 1), (7, 7, 1);
