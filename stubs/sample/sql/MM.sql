-- device path: /var/mobile/Containers/Data/Application/1A2B3C4D-0002-4A5B-8C6D-7E8F9A0B1C02/Documents/34e7c027cd55b3bfe587c416c46ec615/DB/MM.sqlite
-- Stand-in for the iPhone (there is no device here): WeChat's message store of the account
-- wxid_standin01 (its folder is the MD5 of the user name) in the container of com.tencent.xin
-- (AppDomain-com.tencent.xin in a backup), as WeChat/WeChatMsgDB reads and writes it: one table
-- Chat_<MD5 of the partner> per chat, CreateTime in Unix seconds, Des 0 sent / 1 received, Type 1 text,
-- 3 picture (Img/<chat MD5>/<MesLocalID>.pic and .pic_thum), 34 voice (Audio/<chat MD5>/<MesLocalID>.aud).
-- A received message of a chat room starts with "<sender>:\n". Chats: wxid_ada01 (a friend) and
-- 20181203001@chatroom (a group of wxid_ada01 and wxid_bob02).
CREATE TABLE Chat_83dc0adf9e5e1a9cca92228e65370908 (TableVer INTEGER DEFAULT 1, MesLocalID INTEGER PRIMARY KEY AUTOINCREMENT,
    MesSvrID INTEGER DEFAULT 0, CreateTime INTEGER DEFAULT 0, Message TEXT, Status INTEGER DEFAULT 0,
    ImgStatus INTEGER DEFAULT 0, Type INTEGER, Des INTEGER);
CREATE TABLE Chat_f5e5a21558a4290fc299b7ae3bb3fcff (TableVer INTEGER DEFAULT 1, MesLocalID INTEGER PRIMARY KEY AUTOINCREMENT,
    MesSvrID INTEGER DEFAULT 0, CreateTime INTEGER DEFAULT 0, Message TEXT, Status INTEGER DEFAULT 0,
    ImgStatus INTEGER DEFAULT 0, Type INTEGER, Des INTEGER);
CREATE TABLE Hello (MsgType INTEGER, UsrName TEXT, Message TEXT, CreateTime INTEGER);
INSERT INTO Chat_83dc0adf9e5e1a9cca92228e65370908 (MesLocalID, MesSvrID, CreateTime, Message, Status, Type, Des)
    VALUES (1, 7001000000000000001, 1546300800, 'Hi from Ada', 4, 1, 1);
INSERT INTO Chat_83dc0adf9e5e1a9cca92228e65370908 (MesLocalID, MesSvrID, CreateTime, Message, Status, ImgStatus, Type, Des)
    VALUES (2, 7001000000000000002, 1546300900, '<msg><img length="64" hdlength="0" /></msg>', 2, 2, 3, 0);
INSERT INTO Chat_83dc0adf9e5e1a9cca92228e65370908 (MesLocalID, MesSvrID, CreateTime, Message, Status, Type, Des)
    VALUES (3, 7001000000000000003, 1546301000, 'Nice picture', 4, 1, 1);
INSERT INTO Chat_f5e5a21558a4290fc299b7ae3bb3fcff (MesLocalID, MesSvrID, CreateTime, Message, Status, Type, Des)
    VALUES (1, 7001000000000000011, 1546400000, 'wxid_bob02:
Hello group', 4, 1, 1);
INSERT INTO Chat_f5e5a21558a4290fc299b7ae3bb3fcff (MesLocalID, MesSvrID, CreateTime, Message, Status, Type, Des)
    VALUES (2, 7001000000000000012, 1546400100, 'Hi all', 2, 1, 0);
INSERT INTO Chat_f5e5a21558a4290fc299b7ae3bb3fcff (MesLocalID, MesSvrID, CreateTime, Message, Status, Type, Des)
    VALUES (3, 7001000000000000013, 1546400200, 'wxid_ada01:
<msg><voicemsg voicelength="3000" /></msg>', 4, 34, 1);
