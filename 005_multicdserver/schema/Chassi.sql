-- Chassis database (Chassi.mdb): an SQLite file under the Jet name.
CREATE TABLE MULTI_DbVersion (versionId VARCHAR(20));
