-- Catalogue database (Multi.mdb): an SQLite file under the Jet name.
CREATE TABLE SACS_LANGUAGES (LANGUAGE_CODE VARCHAR(10), LANGUAGE_NAME VARCHAR(50), FONT VARCHAR(50));
CREATE TABLE MULTI_DbVersion (versionId VARCHAR(20));
CREATE TABLE Multi_ProParameter ([ITEM] VARCHAR(50), [TEXT] VARCHAR(255));
CREATE TABLE Multi_ValidInformationType (InformationType VARCHAR(10));
CREATE TABLE Multi_Wings_ValidInformationType (InformationType VARCHAR(10));
CREATE TABLE Multi_WebLinks (Description VARCHAR(100), Link VARCHAR(255), Authorized INT, SortOrder INT);
-- TIL documents (WSM workshop manual, TI technical information, SEC exchange parts, ACC accessories):
-- a document, its files (one a language copy), its place in each kind and its serial limits.
CREATE TABLE TIL_Document (DocId VARCHAR(36), PrintNo VARCHAR(20), Title VARCHAR(255), RelDate DATETIME, ExpDate DATETIME);
CREATE TABLE TIL_FILE (DocId VARCHAR(36), FileLang VARCHAR(10), FilePath VARCHAR(255), FileName VARCHAR(255));
CREATE TABLE TIL_WSM (DocId VARCHAR(36), MAINGROUP_NR INT, SUBGROUP_NR INT, TYPE VARCHAR(10), SERIE INT);
CREATE TABLE TIL_TI (DocId VARCHAR(36), MAINGROUP_NR INT, SUBGROUP_NR INT, TYPE VARCHAR(10), SERIE INT);
CREATE TABLE TIL_ACC (DocId VARCHAR(36), MAINGROUP_NR INT, SUBGROUP_NR INT, TYPE VARCHAR(10), SERIE INT);
CREATE TABLE TIL_SEC (DocId VARCHAR(36), MAINGROUP_NR INT, SUBGROUP_NR INT);
CREATE TABLE TIL_SERLIM (DocId VARCHAR(36), LimitComponent VARCHAR(2), LimitStart VARCHAR(10), LimitEnd VARCHAR(10), PRU VARCHAR(3));
-- main and sub groups with their texts in each language
CREATE TABLE SACS_MAINGROUPS (MAINGROUP_NR INT, LANGUAGE_CODE VARCHAR(10), MAINGROUP_TEXT VARCHAR(100));
CREATE TABLE SACS_SUBGROUPS (MAINGROUP_NR INT, SUBGROUP_NR INT, LANGUAGE_CODE VARCHAR(10), SUBGROUP_TEXT VARCHAR(100));
-- the catalogues of a development stage and product class
CREATE TABLE SACS_CATALOGUE (CATALOGUE_NUMBER INT, DEV_STAGE VARCHAR(2), PRODUCT_CLASS VARCHAR(2), DESCRIPTION VARCHAR(100), HIDE_IN_MULTI BIT);
-- the designs of each equipment variant, with their texts in each language
CREATE TABLE FPC_VARIANT (DEV_STAGE VARCHAR(2), PRD_CLS VARCHAR(2), LANGUAGE_CODE VARCHAR(10), Variant VARCHAR(20), DesignCode VARCHAR(10), Design VARCHAR(255));
-- the filter trie of an information type and main group (or language, for documents): MFilterMgr's blob
CREATE TABLE Multi_Filter_Trie (InformationType VARCHAR(10), Maingroup_Nr INT, LanguageCode VARCHAR(10), Trie BLOB);
-- TIL documents of a vehicle's FFU number (FFU_NO) or of an equipment variant ([Limit], FPC-<family>=<design>)
CREATE TABLE TIL_VARIANT_TIL_MTRX (FFU_NO INT, FFU_SUB_NO INT, [Limit] VARCHAR(20), DocId VARCHAR(36));
