-- Catalogue database (Multi.mdb): an SQLite file under the Jet name.
CREATE TABLE SACS_LANGUAGES (LANGUAGE_CODE VARCHAR(10), LANGUAGE_NAME VARCHAR(50));
