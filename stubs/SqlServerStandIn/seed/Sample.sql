Create Table dbo.[Customers]
(
	CustomerID int IDENTITY (1, 1) NOT FOR REPLICATION NOT NULL ,
	Name nvarchar(40) NOT NULL ,
	Status nvarchar(10) DEFAULT 'new' NULL ,
	RowGuid uniqueidentifier ROWGUIDCOL NULL ,
	CONSTRAINT Customers_PK PRIMARY KEY (CustomerID)
)
GO
Create Table dbo.[Orders]
(
	OrderID int NOT NULL ,
	CustomerID int NOT NULL REFERENCES Customers(CustomerID) ,
	Amount decimal(10, 2) NULL ,
	Quantity int NULL ,
	CONSTRAINT Orders_PK PRIMARY KEY (OrderID)
)
GO
insert into Customers (Name) values ('Ada'), ('Grace');
insert into Orders values (1, 1, 12.5, 3), (2, 2, 99, 1);
insert into sysusers (uid, name, sid, islogin, issqlrole) values (5, 'robin', 2, 1, 0), (6, 'kimuser', 3, 1, 0), (16384, 'sales', null, 0, 1), (16385, 'auditors', null, 0, 1);
insert into sysmembers values (5, 16384), (6, 16384), (6, 16385);
insert into sysobjects (name, type, parent_obj) values
	('GetCustomers', 'P', 0), ('GetOrders', 'P', 0), ('xp_sample', 'X', 0), ('xp_echo', 'X', 0),
	('CustomerNames', 'V', 0), ('BigOrders', 'V', 0), ('QuantityRule', 'R', 0), ('AmountRule', 'R', 0),
	('OrderTotal', 'FN', 0), ('CustomerCount', 'FN', 0), ('CustomerOrders', 'TF', 0), ('RecentOrders', 'TF', 0),
	('Orders_Insert', 'TR', object_id('Orders')), ('Orders_Update', 'TR', object_id('Orders')),
	('CK_Orders_Amount', 'C', object_id('Orders')), ('CK_Orders_Quantity', 'C', object_id('Orders'));
insert into syscomments (id, text) values
	(object_id('GetCustomers'), 'CREATE PROCEDURE GetCustomers AS SELECT * FROM Customers'),
	(object_id('GetOrders'), 'CREATE PROCEDURE GetOrders @CustomerID int AS SELECT * FROM Orders WHERE CustomerID = @CustomerID'),
	(object_id('CustomerNames'), 'CREATE VIEW CustomerNames AS SELECT CustomerID, Name FROM Customers'),
	(object_id('BigOrders'), 'CREATE VIEW BigOrders AS SELECT OrderID, Amount FROM Orders WHERE Amount > 50'),
	(object_id('QuantityRule'), 'CREATE RULE QuantityRule AS @q > 0'),
	(object_id('AmountRule'), 'CREATE RULE AmountRule AS @a >= 0'),
	(object_id('OrderTotal'), 'CREATE FUNCTION OrderTotal (@OrderID int) RETURNS decimal(10, 2) AS BEGIN RETURN (SELECT Amount * Quantity FROM Orders WHERE OrderID = @OrderID) END'),
	(object_id('CustomerCount'), 'CREATE FUNCTION CustomerCount () RETURNS int AS BEGIN RETURN (SELECT COUNT(*) FROM Customers) END'),
	(object_id('CustomerOrders'), 'CREATE FUNCTION CustomerOrders (@CustomerID int) RETURNS @t TABLE (OrderID int) AS BEGIN INSERT @t SELECT OrderID FROM Orders WHERE CustomerID = @CustomerID RETURN END'),
	(object_id('RecentOrders'), 'CREATE FUNCTION RecentOrders () RETURNS @t TABLE (OrderID int) AS BEGIN INSERT @t SELECT TOP 10 OrderID FROM Orders ORDER BY OrderID DESC RETURN END'),
	(object_id('Orders_Insert'), 'CREATE TRIGGER Orders_Insert ON Orders FOR INSERT AS UPDATE Customers SET Status = ''active'' WHERE CustomerID IN (SELECT CustomerID FROM inserted)'),
	(object_id('Orders_Update'), 'CREATE TRIGGER Orders_Update ON Orders FOR UPDATE AS RETURN'),
	(object_id('CK_Orders_Amount'), '([Amount] >= 0)'),
	(object_id('CK_Orders_Quantity'), '([Quantity] < 1000)');
insert into syscolumns (id, colid, name, xtype, length) values
	(object_id('CustomerNames'), 1, 'CustomerID', 56, 4), (object_id('CustomerNames'), 2, 'Name', 231, 40),
	(object_id('BigOrders'), 1, 'OrderID', 56, 4), (object_id('BigOrders'), 2, 'Amount', 106, 17);
insert into sysconstraints (constid, id, colid, status) values
	(object_id('CK_Orders_Amount'), object_id('Orders'), 0, 4),
	(object_id('CK_Orders_Quantity'), object_id('Orders'), 4, 4);
update syscolumns set domain = object_id('QuantityRule') where id = object_id('Orders') and name = 'Quantity';
insert into sysindexes values (object_id('Orders'), 2, 'IX_Orders_Customer');
insert into sysindexkeys values (object_id('Orders'), 2, 2, 1), (object_id('Orders'), 2, 4, 2);
insert into sysprotects values
	(object_id('Customers'), 5, 193, 205), (object_id('Customers'), 5, 195, 205), (object_id('Customers'), 5, 196, 206),
	(object_id('Customers'), 6, 193, 205), (object_id('Customers'), 6, 197, 206),
	(object_id('GetCustomers'), 5, 224, 205), (object_id('Orders'), 5, 26, 206);
