-- device path: /var/mobile/Containers/Data/Application/1A2B3C4D-0002-4A5B-8C6D-7E8F9A0B1C02/Documents/34e7c027cd55b3bfe587c416c46ec615/DB/WCDB_Contact.sqlite
-- Stand-in for the iPhone (there is no device here): WeChat's contacts of the account wxid_standin01
-- (com.tencent.xin), as WeChat/WeChatContactDB reads them: one Friend row per user name (the account
-- itself, friends, a chat room "...@chatroom", an official account "gh_..."); dbContactRemark is a
-- protobuf of 1 nickname, 2 alias, 3 remark, dbContactHeadImage one of 2 small and 3 large image address.
CREATE TABLE Friend (userName TEXT PRIMARY KEY, type INTEGER DEFAULT 0, certificationFlag INTEGER DEFAULT 0,
    imgStatus INTEGER DEFAULT 0, encodeUserName TEXT, dbContactLocal BLOB, dbContactOther BLOB, dbContactRemark BLOB,
    dbContactHeadImage BLOB, dbContactProfile BLOB, dbContactSocial BLOB, dbContactChatRoom BLOB, dbContactBrand BLOB);
INSERT INTO Friend (userName, type, dbContactRemark, dbContactHeadImage) VALUES ('wxid_standin01', 3,
    X'0A085374616E642D696E12097374616E64696E5F77',
    X'1225687474703A2F2F77782E716C6F676F2E636E2F6D6D686561642F7374616E64696E2F3133321A23687474703A2F2F77782E716C6F676F2E636E2F6D6D686561642F7374616E64696E2F30');
INSERT INTO Friend (userName, type, dbContactRemark, dbContactHeadImage) VALUES ('wxid_ada01', 3,
    X'0A0341646112056164615F771A06416461204C2E',
    X'1221687474703A2F2F77782E716C6F676F2E636E2F6D6D686561642F6164612F313332');
INSERT INTO Friend (userName, type, dbContactRemark) VALUES ('wxid_bob02', 3, X'0A03426F62');
INSERT INTO Friend (userName, type, dbContactRemark) VALUES ('20181203001@chatroom', 2, X'0A0646616D696C79');
INSERT INTO Friend (userName, type, dbContactRemark) VALUES ('gh_standinnews', 3, X'0A0D5374616E642D696E204E657773');
