-- Schema of Components/READSETTING.SSDATA, the reading settings template copied into the data folder
-- (MainModel.SetReadSettingConnectionString) and read through
-- src/CommonXDAO/Queries/ReadSettingQuery.sssetting. The build (target MakeSsdataTemplates in
-- MarkKun3.csproj) runs this script on an empty SQLite file.
-- ReadSettingEntity reads ReadSetting.Rows[0], so the table ships with its one row of defaults.

CREATE TABLE ReadSetting (
	readSettingID INTEGER PRIMARY KEY,
	watchDirectoryPath TEXT DEFAULT '',
	usesTwainScanner TEXT DEFAULT 'True',
	selectSourceOnLoadFormReading TEXT DEFAULT 'False',
	usesSearchesSubfolderSetting TEXT DEFAULT 'True',
	searchesSubfolder TEXT DEFAULT 'False',
	usesRemoveEdgeBlackSetting TEXT DEFAULT 'True',
	removeEdgeBlack TEXT DEFAULT 'False',
	usesMultiImage TEXT DEFAULT 'True',
	rotatesImage TEXT DEFAULT 'True',
	usesJpgFileNameSetting TEXT DEFAULT 'True',
	changesJpgFileName TEXT DEFAULT 'False',
	usesImgFileSortSetting TEXT DEFAULT 'True',
	usesExitDialogSetting TEXT DEFAULT 'True',
	showsExitDialog TEXT DEFAULT 'True',
	exitDialogSpan INTEGER DEFAULT 0,
	usesCalibration TEXT DEFAULT 'False',
	usesImageAligner TEXT DEFAULT 'False',
	UsesSegmentSetting TEXT DEFAULT 'False',
	readTargetMode INTEGER DEFAULT 0,
	readErrorProcessing INTEGER DEFAULT 0,
	rebRange INTEGER DEFAULT 0,
	sensitivity INTEGER DEFAULT 0,
	directoryNameReadImage TEXT DEFAULT 'ReadImage',
	directoryNameDisplayImage TEXT DEFAULT 'DisplayImage'
);
INSERT INTO ReadSetting (readSettingID) VALUES (1);

CREATE TABLE ImageFileExtension (
	ID INTEGER PRIMARY KEY,
	readSettingID INTEGER,
	imageFileExtension TEXT
);
CREATE TABLE TargetFilesSortItem (
	ID INTEGER PRIMARY KEY,
	readSettingID INTEGER,
	targetFilesSortItem INTEGER,
	orderNumber INTEGER
);
-- Image files are read in file-name order (ImageFilesSortItem.fileName = 0; CommonReaderBL's Sort_TargetFiles adds
-- the write time after it).
INSERT INTO TargetFilesSortItem (readSettingID, targetFilesSortItem, orderNumber) VALUES (1, 0, 1);
CREATE TABLE OptionValue (
	optionValueID INTEGER PRIMARY KEY,
	attribute INTEGER,
	targetID INTEGER,
	optionName TEXT,
	optionValue TEXT
);
