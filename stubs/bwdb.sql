-- Stand-in for WebAccess's project database (an Access file): the tables the Express page and ExpNodeConfig use.
create table pProject (ProjIdbw integer primary key, ProjName text unique);
create table pNode (ProjNodeIdbw integer primary key, ProjIdbw integer, NodeName text, unique (ProjIdbw, NodeName));
create table pComport (ProjNodeIdbw integer, ComportNbr integer);
