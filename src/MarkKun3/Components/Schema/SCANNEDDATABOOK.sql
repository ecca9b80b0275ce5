-- Schema of Components/SCANNEDDATABOOK.SSDATA, the template copied into every data folder.
-- The build (target MakeSsdataTemplates in MarkKun3.csproj) runs this script on an empty SQLite
-- file. Tables start empty. Table and column names are the ones the queries in
-- src/CommonXDAO/Queries/*.sssetting and the entities (Definition) use.
-- Rows of ScannedDataPage, ImageFile, CorrectGroup, ColumnError, IsUsed and OptionValue belong to
-- a test through an OptionValue row (attribute = Enums.Attribute of the table, targetID = the
-- row's ID, optionName = 'ParentDataUnitID', optionValue = the test's DATAUNITID).
-- Tables whose presence the code tests before making them (OfflineDistributedScoringDataInfo, USERINFO,
-- SCORERINFO, ATTENDANCE, RUNNER, REPORTDATA, ...) are left to their Create queries.

-- Data units (folders, years, subjects, tests, ...)
CREATE TABLE DATAUNIT (
	DATAUNITID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	DATAUNITNAME TEXT,
	DATAUNITTYPE INTEGER,
	DATAUNITVISIBLITY INTEGER DEFAULT 0
);
CREATE TABLE DATAUNITOPTION (
	DATAUNITOPTIONID INTEGER PRIMARY KEY,
	DATAUNITID INTEGER,
	DATAUNITOPTIONNAME TEXT,
	DATAUNITOPTIONTYPE TEXT
);

-- Scanned data of the tests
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
CREATE TABLE ImageFile (
	imageFileOrderNumber INTEGER PRIMARY KEY,
	sheetOrderNumber INTEGER,
	scannedDataPageID INTEGER,
	pageNumber INTEGER,
	fileName TEXT,
	originalFileName TEXT,
	identifierValue TEXT,
	readErrorType INTEGER,
	sheetImageType INTEGER,
	readImageMode INTEGER,
	isAligned TEXT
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
CREATE TABLE OptionValue (
	optionValueID INTEGER PRIMARY KEY,
	attribute INTEGER,
	targetID INTEGER,
	optionName TEXT,
	optionValue TEXT
);
-- A sheet's category stands once for each test of that sheet, under the test's own group.
CREATE TABLE MarkCategory (
	markCategoryID INTEGER NOT NULL,
	groupID INTEGER NOT NULL,
	sheetPageID INTEGER,
	markCategoryName TEXT,
	displayName TEXT,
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
	markGroupTypeName TEXT,
	decordedStringLength INTEGER,
	PRIMARY KEY (markCategoryID, groupID)
);
CREATE TABLE Part (
	partID INTEGER PRIMARY KEY,
	angle INTEGER,
	X REAL,
	Y REAL,
	width REAL,
	height REAL,
	dispX INTEGER,
	dispY INTEGER,
	dispwidth INTEGER,
	dispheight INTEGER,
	areaIsFaceSide TEXT
);
CREATE TABLE MapMarkCategoryPart (
	markCategoryID INTEGER NOT NULL,
	partID INTEGER NOT NULL,
	orderNumber INTEGER,
	PRIMARY KEY (markCategoryID, partID)
);
-- The adjust points found on an image: their centres only. The layout's AdjustPoint rows carry a
-- size, and LocationAdjuster takes a row with width/height columns at its centre, so these have none.
CREATE TABLE ImageAdjustPoint (
	imageAdjustPointID INTEGER PRIMARY KEY,
	imageFileOrderNumber INTEGER,
	adjustPointID INTEGER,
	X REAL,
	Y REAL
);
CREATE TABLE ScannedDataCell (
	imageFileOrderNumber INTEGER NOT NULL,
	groupID INTEGER NOT NULL,
	cellValue TEXT,
	cellState INTEGER,
	PRIMARY KEY (imageFileOrderNumber, groupID)
);
-- The value read from each mark unit: the columns UnitValueCollection (Definition's Definition.cs) loads and saves.
CREATE TABLE UnitValue (
	unitValueID INTEGER PRIMARY KEY,
	markCategoryID INTEGER,
	markUnitID INTEGER,
	imageFileOrderNumber INTEGER,
	markAreaID INTEGER,
	markAreaValueType INTEGER,
	unitType INTEGER,
	markValue TEXT,
	judgeValue REAL
);
CREATE TABLE BarcodeValue (
	barcodeValueID INTEGER PRIMARY KEY,
	imageFileOrderNumber INTEGER,
	markCategoryID INTEGER,
	readValue TEXT
);
CREATE TABLE CategoryScore (
	ID INTEGER PRIMARY KEY,
	DATAUNITID INTEGER,
	sheetPageID INTEGER,
	X REAL,
	Y REAL,
	width REAL,
	height REAL,
	direction INTEGER,
	type INTEGER,
	itemWrap INTEGER,
	aligment INTEGER,
	categoryNumber INTEGER,
	orderNumber INTEGER
);
CREATE TABLE UseMonochromeImage (
	imageFileOrderNumber INTEGER NOT NULL,
	groupID INTEGER NOT NULL,
	isUsed TEXT,
	isLight TEXT,
	PRIMARY KEY (imageFileOrderNumber, groupID)
);

-- Free format (frame-less) sheets
CREATE TABLE MapFrameLessPart (
	ID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	partID INTEGER,
	FreeFormatTabEnum INTEGER,
	areaIsFaceSide TEXT
);
CREATE TABLE FrameLessLockSheet (
	ID INTEGER PRIMARY KEY,
	DATAUNITID INTEGER,
	NAMELISTID INTEGER,
	displayNumber INTEGER,
	frontImageFileOrderNumber INTEGER,
	backImageFileOrderNumber INTEGER,
	frontFileName TEXT,
	backFileName TEXT,
	isLocked TEXT,
	isDeleted TEXT
);

-- Scoring by several scorers
CREATE TABLE IndividualCellValue (
	userSerialNumber TEXT NOT NULL,
	imageFileOrderNumber INTEGER NOT NULL,
	groupID INTEGER NOT NULL,
	cellValue TEXT,
	cellState INTEGER,
	note TEXT,
	merged TEXT,
	adopted TEXT,
	PRIMARY KEY (userSerialNumber, imageFileOrderNumber, groupID)
);
CREATE TABLE IndividualCellValue_Administrator (
	DATAUNITID INTEGER,
	userSerialNumber TEXT,
	imageFileOrderNumber INTEGER NOT NULL,
	groupID INTEGER NOT NULL,
	cellValue TEXT,
	cellState INTEGER,
	note TEXT,
	merged TEXT,
	adopted TEXT,
	PRIMARY KEY (imageFileOrderNumber, groupID)
);
CREATE TABLE DATAFOLDERUSER (
	DATAFOLDERUSERID INTEGER PRIMARY KEY,
	DATAFOLDERUSERNAME TEXT,
	DATAFOLDERUSERLICENSECODE TEXT,
	DATAFOLDERUSERLEVEL INTEGER,
	ISDELETED TEXT DEFAULT 'False'
);
CREATE TABLE DATAFOLDERUSEROPTION (
	DATAFOLDERUSEROPTIONID INTEGER PRIMARY KEY,
	DATAFOLDERUSERID INTEGER,
	OPTIONNAME TEXT,
	OPTIONVALUE TEXT
);
CREATE TABLE WORKINGUSER (
	WORKINGUSERID INTEGER PRIMARY KEY,
	DATAFOLDERUSERID INTEGER,
	WORKINGDATAUNITID INTEGER,
	WORKINGSTATE INTEGER,
	WORKINGSTARTTIME TEXT,
	WORKINGUSERLASTACCESSTIME TEXT,
	ISDELETED TEXT DEFAULT 'False'
);
CREATE TABLE WORKINGUSERONLINE (
	WORKINGUSERID INTEGER PRIMARY KEY,
	DATAFOLDERUSERID INTEGER,
	WORKINGDATAUNITID INTEGER,
	WORKINGSTATE INTEGER,
	WORKINGSTARTTIME TEXT,
	WORKINGUSERLASTACCESSTIME TEXT,
	ISDELETED TEXT DEFAULT 'False'
);

-- Questions of the tests
CREATE TABLE QUESTIONTABLE (
	QUESTIONID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	GROUPID INTEGER,
	GROUPOWNERID INTEGER,
	QUESTIONNAME TEXT,
	QUESTIONNUMBER TEXT,
	LISTNUMBER INTEGER,
	PAGENUMBER INTEGER,
	SCORINGTYPE INTEGER,
	CORRECT TEXT,
	SCORE REAL,
	SCOREDOWN REAL,
	ISDELETED TEXT DEFAULT 'False'
);
CREATE TABLE QUESTIONCATEGORY (
	QUESTIONCATEGORYID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	QUESTIONCATEGORYNAME TEXT,
	LISTNUMBER INTEGER,
	ISDELETED TEXT DEFAULT 'False'
);
CREATE TABLE QUESTIONCATEGORYITEMTABLE (
	QUESTIONCATEGORYITEMID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	QUESTIONID INTEGER,
	QUESTIONCATEGORYID INTEGER,
	QUESTIONCATEGORYITEMMASTERID INTEGER,
	QUESTIONCATEGORYITEMNAME TEXT,
	ISDELETED TEXT DEFAULT 'False'
);
CREATE TABLE QUESTIONCATEGORYITEMMASTER (
	QUESTIONCATEGORYITEMMASTERID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	QUESTIONCATEGORYID INTEGER,
	QUESTIONCATEGORYITEMNAME TEXT,
	QUESTIONCATEGORYITEMORDER INTEGER,
	ISDELETED TEXT DEFAULT 'False'
);
CREATE TABLE QUESTIONSCORERTABLE (
	QUESTIONSCORERID INTEGER PRIMARY KEY,
	QUESTIONID INTEGER,
	DATAUNITID INTEGER,
	ORDERNUMBER INTEGER,
	SCORERID INTEGER,
	SHEETORDERNUMBER INTEGER
);
CREATE TABLE QUESTIONTABLEGROUPOWNER (
	ID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	GROUPOWNERID INTEGER,
	GROUPID INTEGER,
	QUESTIONID INTEGER,
	QUESTIONNAME TEXT,
	OWNERQUESTIONNAME TEXT
);
CREATE TABLE PRESCORER (
	ID INTEGER PRIMARY KEY,
	DATAUNITID INTEGER,
	SCORERID INTEGER,
	orderNumber INTEGER,
	rangeType INTEGER,
	rangeValue TEXT
);

-- Name lists
CREATE TABLE NAMELIST (
	NAMELISTID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	ATTENDANCE TEXT
);
CREATE TABLE NAMELISTPROPERTY (
	PROPERTYID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	propertyType INTEGER,
	propertyName TEXT,
	ISKEY TEXT,
	minimumDigit INTEGER,
	maximumDigit INTEGER,
	checkDigit TEXT,
	checkFormat TEXT,
	format TEXT
);
CREATE TABLE NAMELISTATTRIBUTE (
	ATTRIBUTEID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	NAMELISTID INTEGER,
	NAMELISTPROPERTYID INTEGER,
	VALUE TEXT
);

-- Old allocation tables
CREATE TABLE ALLOCATIONTABLE (
	ID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	QUESTIONID INTEGER,
	VALUE TEXT
);
CREATE TABLE CORRECTTABLE (
	ID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	QUESTIONID INTEGER,
	VALUE TEXT
);
CREATE TABLE FIELD (
	ID INTEGER PRIMARY KEY,
	PARENTID INTEGER,
	NAME TEXT,
	VALUE TEXT
);

-- Files downloaded from Google Classroom
CREATE TABLE DownLoadFile (
	ID INTEGER PRIMARY KEY,
	DATAUNITID INTEGER,
	DOWNLOADFILENAME TEXT,
	ImageFileOrderNumber INTEGER,
	CLASSID TEXT,
	COURSEWORKID TEXT,
	STUDENTSUBMISSIONID TEXT,
	GOOGLEDRIVEFILEID TEXT,
	STUDENTID TEXT,
	STUDENTNAME TEXT
);

-- Column value conversion (dictionary per column)
CREATE TABLE ColumnValueDictionary (
	dictionaryName TEXT PRIMARY KEY,
	beforeValueLength INTEGER,
	contents TEXT
);
CREATE TABLE ColumnValueDictionaryValue (
	dictionaryName TEXT NOT NULL,
	beforeValue TEXT NOT NULL,
	afterValue TEXT,
	PRIMARY KEY (dictionaryName, beforeValue)
);
CREATE TABLE ConvertSetting (
	columnName TEXT PRIMARY KEY,
	start INTEGER,
	end INTEGER,
	dictionaryName TEXT
);
