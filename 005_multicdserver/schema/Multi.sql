-- Catalogue database (Multi.mdb): an SQLite file under the Jet name.
CREATE TABLE SACS_LANGUAGES (LANGUAGE_CODE VARCHAR(10), LANGUAGE_NAME VARCHAR(50));
CREATE TABLE MULTI_DbVersion (versionId VARCHAR(20));
CREATE TABLE Multi_ProParameter ([ITEM] VARCHAR(50), [TEXT] VARCHAR(255));
CREATE TABLE Multi_ValidInformationType (InformationType VARCHAR(10));
CREATE TABLE Multi_Wings_ValidInformationType (InformationType VARCHAR(10));
CREATE TABLE Multi_WebLinks (Description VARCHAR(100), Link VARCHAR(255), Authorized INT, SortOrder INT);
