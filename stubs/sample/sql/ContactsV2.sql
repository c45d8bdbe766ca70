-- device path: /var/mobile/Containers/Shared/AppGroup/5B6C7D8E-9F0A-4B1C-8D2E-3F4A5B6C7D01/ContactsV2.sqlite
-- Stand-in for the iPhone (there is no device here): WhatsApp's contact store, the second file the
-- WhatsApp database pull (WhatsappBackupHandler) waits for; its contents are not read.
CREATE TABLE Z_PRIMARYKEY (Z_ENT INTEGER PRIMARY KEY, Z_NAME VARCHAR, Z_SUPER INTEGER, Z_MAX INTEGER);
CREATE TABLE ZWAADDRESSBOOKCONTACT (Z_PK INTEGER PRIMARY KEY, Z_ENT INTEGER, Z_OPT INTEGER, ZABUSERID INTEGER,
    ZFULLNAME VARCHAR, ZGIVENNAME VARCHAR, ZPHONENUMBER VARCHAR, ZWHATSAPPID VARCHAR);
INSERT INTO Z_PRIMARYKEY VALUES (1, 'WAAddressBookContact', 0, 1);
INSERT INTO ZWAADDRESSBOOKCONTACT VALUES (1, 1, 1, 1, 'Ada Lovelace', 'Ada', '+8613800000001', '8613800000001@s.whatsapp.net');
