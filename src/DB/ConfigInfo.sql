-- The ConfigInfo table that ConfigInfoAccess reads and updates, with one row for each key that
-- SMSNetworkConfigStorage uses. SetKeyValue only updates rows, so every key starts here empty.
create table ConfigInfo (
    cName nvarchar(30) not null,
    cValue nvarchar(4000) null,
    cType nvarchar(20) null
);

insert into ConfigInfo (cName, cValue, cType) values ('URL', '', 'String');
insert into ConfigInfo (cName, cValue, cType) values ('CompanyID', '', 'Int');
insert into ConfigInfo (cName, cValue, cType) values ('UID', '', 'String');
insert into ConfigInfo (cName, cValue, cType) values ('PWD', '', 'String');
insert into ConfigInfo (cName, cValue, cType) values ('UseAgent', '', 'Int');
insert into ConfigInfo (cName, cValue, cType) values ('AgentIP', '', 'String');
insert into ConfigInfo (cName, cValue, cType) values ('AgentPort', '', 'Int');
insert into ConfigInfo (cName, cValue, cType) values ('AgentUID', '', 'String');
insert into ConfigInfo (cName, cValue, cType) values ('AgentPWD', '', 'String');
