-- Local database (Multi6Db.mdb): an SQLite file under the Jet name.
CREATE TABLE System (Property VARCHAR(50), PropertyValue VARCHAR(50));
