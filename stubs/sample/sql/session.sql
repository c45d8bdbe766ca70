-- device path: /var/mobile/Containers/Data/Application/1A2B3C4D-0002-4A5B-8C6D-7E8F9A0B1C02/Documents/34e7c027cd55b3bfe587c416c46ec615/session/session.db
-- Stand-in for the iPhone (there is no device here): WeChat's chat list of the account wxid_standin01
-- (com.tencent.xin), as WeChat/WeChatMsgDB reads it: one SessionAbstract row per chat, CreateTime of
-- its last message in Unix seconds.
CREATE TABLE SessionAbstract (UsrName TEXT, CreateTime INTEGER, UnReadCount INTEGER, ConStrRes1 TEXT, ConStrRes2 TEXT,
    ConIntRes1 INTEGER, ConIntRes2 INTEGER);
INSERT INTO SessionAbstract (UsrName, CreateTime, UnReadCount) VALUES ('wxid_ada01', 1546301000, 0);
INSERT INTO SessionAbstract (UsrName, CreateTime, UnReadCount) VALUES ('20181203001@chatroom', 1546400200, 1);
