Create Table dbo.[Parent]
(
	Id int IDENTITY (10, 5) NOT FOR REPLICATION NOT NULL ,
	Label nvarchar(20) DEFAULT 'none' NULL ,
	Tag uniqueidentifier ROWGUIDCOL NULL ,
	CONSTRAINT Parent_PK PRIMARY KEY (Id)
)
GO
Create Table dbo.[Child]
(
	RowNo int NOT NULL ,
	ParentId int NOT NULL REFERENCES Parent(Id) ,
	Qty int NULL ,
	CONSTRAINT Child_PK PRIMARY KEY (RowNo)
)
GO
insert into sysusers (uid, name, sid, islogin, issqlrole) values (5, 'lee', 2, 1, 0), (6, 'maxuser', 3, 1, 0), (16384, 'staff', null, 0, 1);
insert into sysmembers values (5, 16384), (6, 16384);
insert into sysobjects (name, type, parent_obj) values ('ListParents', 'P', 0), ('AllChildren', 'P', 0), ('xp_one', 'X', 0),
	('ParentView', 'V', 0), ('QtyRule', 'R', 0), ('Twice', 'FN', 0), ('Kids', 'TF', 0),
	('Child_Insert', 'TR', object_id('Child')), ('CK_Child_Qty', 'C', object_id('Child'));
-- Source text that does not fit one syscomments row goes on in the next colid.
insert into syscomments (id, colid, text) values (object_id('ListParents'), 1, 'CREATE PROCEDURE ListParents AS '), (object_id('ListParents'), 2, 'SELECT * FROM Parent'),
	(object_id('AllChildren'), 1, 'CREATE PROCEDURE AllChildren AS SELECT * FROM Child'),
	(object_id('ParentView'), 1, 'CREATE VIEW ParentView AS '), (object_id('ParentView'), 2, 'SELECT Id, Label FROM Parent'),
	(object_id('QtyRule'), 1, 'CREATE RULE QtyRule '), (object_id('QtyRule'), 2, 'AS @q > 0'),
	(object_id('Twice'), 1, 'CREATE FUNCTION Twice (@n int) RETURNS int '), (object_id('Twice'), 2, 'AS BEGIN RETURN @n * 2 END'),
	(object_id('Kids'), 1, 'CREATE FUNCTION Kids () RETURNS @t TABLE (Id int) AS BEGIN RETURN END'),
	(object_id('Child_Insert'), 1, 'CREATE TRIGGER Child_Insert ON Child '), (object_id('Child_Insert'), 2, 'FOR INSERT AS RETURN'),
	(object_id('CK_Child_Qty'), 1, '([Qty] < 100)');
insert into syscolumns (id, colid, name, xtype, length) values (object_id('ParentView'), 1, 'Id', 56, 4), (object_id('ParentView'), 2, 'Label', 231, 20);
insert into sysconstraints (constid, id, colid, status) values (object_id('CK_Child_Qty'), object_id('Child'), 0, 4);
update syscolumns set domain = object_id('QtyRule') where id = object_id('Child') and name = 'Qty';
insert into sysindexes values (object_id('Child'), 2, 'IX_Child_Parent');
insert into sysindexkeys values (object_id('Child'), 2, 2, 1);
insert into sysprotects values (object_id('Parent'), 5, 193, 205), (object_id('Parent'), 5, 196, 206), (object_id('Parent'), 6, 195, 205);
