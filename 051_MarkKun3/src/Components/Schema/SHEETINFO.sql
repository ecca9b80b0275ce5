-- Schema of Components/SHEETINFO.SSDATA, the sheet layouts the program ships. The program copies it
-- over the user's copy on every start (MainModel.SetSheetInfoConnectionStringOnWindowLoaded) and
-- reads it through 013_CommonXDAO/src/Queries/SheetInfoQuery.sssetting. The build (target
-- MakeSsdataTemplates in MarkKun3.csproj) runs this script on an empty SQLite file.
-- The layout tables have the columns CreateCustomSheetInfoDataSet (021_Core) fills for custom sheets.
-- Groups, CorrectGroup, ColumnError, ColumnErrorOption, IsUsed and ScannedDataPage hold each sheet's
-- rows for the tables of the same name in SCANNEDDATABOOK.SSDATA (same columns; sheetID names the sheet).
-- No sheet layout ships with the sources, so the tables start empty.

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
