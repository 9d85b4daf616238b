-- TBWebLib's own tables: the per-user CRUD permissions and the user logbook
create table userpermission (
    id nvarchar(50) not null primary key,
    dataid nvarchar(50) not null,
    userid nvarchar(450) not null,
    iscreate int not null default 0,
    isread int not null default 0,
    isupdate int not null default 0,
    isdelete int not null default 0,
    iscancel int not null default 0,
    isexport int not null default 0
);

create table Userlogbook (
    DataID nvarchar(50),
    WorkType nvarchar(50),
    DataKey bigint,
    DataCode nvarchar(50),
    UserId nvarchar(450),
    UserName nvarchar(256),
    Remark nvarchar(1000)
);
