-- The program's database (Database\smppclient.dat), as its SQL reads it. The build makes the file
-- from this script where it is missing.
create table AddresBookItemTypes (ID integer primary key, Name varchar(50) not null);
insert into AddresBookItemTypes (ID, Name) values (1, 'Группа');
insert into AddresBookItemTypes (ID, Name) values (2, 'Контакт');

-- Type 1 is a group, 2 a contact; a group has an empty Number.
create table AddressBook (
  ID integer primary key autoincrement,
  Type byte not null references AddresBookItemTypes (ID),
  Name varchar(255) not null,
  Number varchar(25) not null default '',
  TON byte not null default 1,
  NPI byte not null default 1,
  isHidden logical not null default 0,
  unique (Type, Name));

create table AddressBookLinks (
  Owner_ID integer not null,
  Child_ID integer not null,
  primary key (Owner_ID, Child_ID));

-- A mailing: the attributes of SMSDocument's XML root.
create table SMS (
  ID integer primary key autoincrement,
  Name varchar(50) not null,
  Text varchar(250) not null,
  Alias varchar(50) not null,
  Coding byte not null,
  Priority byte not null,
  isRestricted logical not null default 0,
  isSheduled logical not null default 0,
  StartFrom datetime,
  DayBoundFrom datetime,
  DayBoundTo datetime,
  UseTranslit logical not null default 0);

-- A mailing's recipients (its XML Recipients/Item); State is an SMSStatus.
create table sms_recipients (
  ID integer primary key autoincrement,
  SMS_ID integer not null references SMS (ID),
  Recipient varchar(25) not null,
  DestTON byte not null,
  DestNPI byte not null,
  State integer not null default 0,
  LastSent datetime,
  LastResponse datetime);

-- Each PDU sent (Direction 1) or received for a recipient.
create table History (
  ID integer primary key autoincrement,
  TStamp datetime not null,
  Rcpt_ID integer not null,
  PacketID integer,
  MessageID varchar(65),
  Sequence integer,
  CommandName varchar(20) not null,
  Direction byte not null,
  StatusText varchar(255),
  msgText varchar(255));

create table GlobalData (VersionID varchar(10), Plugin varchar(50));
