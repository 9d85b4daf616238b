-- the example's one table: items, their quantity in pieces, and the record edit info
create table items (
    code nvarchar(20) not null primary key,
    name nvarchar(100) not null,
    qty int not null default 0,
    lasteditor nvarchar(256),
    lasteditdate datetime,
    iscancel int not null default 0,
    isprotect int not null default 0
);
