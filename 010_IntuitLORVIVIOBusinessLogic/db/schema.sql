-- Company database for the business logic, PostgreSQL form (the program ran on SQL Anywhere).
-- Only the tables and columns the SQL and the model classes use. Loaded by .ci/pg into a fresh
-- database by its owner, with the citext extension already there; unquoted names fold to lower
-- case, so QBPOS.X and upper-case table names resolve as on SQL Anywhere.
-- Text columns are citext, since SQL Anywhere compares strings without case (=, LIKE, keys).
-- Primary keys keep PostgreSQL's default name <table>_pkey: the SQL Anywhere stand-in turns
-- "insert ... on existing update" into "on conflict on constraint <table>_pkey".
CREATE SCHEMA qbpos;
SET search_path = qbpos, public;

-- SQL Anywhere functions and catalog the SQL calls.
CREATE FUNCTION isnull(anycompatible, anycompatible) RETURNS anycompatible LANGUAGE sql IMMUTABLE AS 'SELECT coalesce($1, $2)';
CREATE FUNCTION today() RETURNS date LANGUAGE sql STABLE AS 'SELECT current_date';

CREATE TABLE Inventory (
  ItemSID bigint PRIMARY KEY, ItemNO integer, DataState integer, InvenFlag integer, ItemScale integer,
  QBItemType integer, TaxCode integer, SerialFlag integer, PrintTag smallint, NoCommission smallint,
  NewInvnItem smallint, BelowReorder smallint, PriceChanged smallint, ReorderNotNull smallint,
  QtyChanged smallint, HasImages smallint, TrackRewards smallint, Comments citext, UDF1 citext,
  UDF2 citext, UDF3 citext, UDF4 citext, UDF5 citext, UnitOfMeasure citext, OrderByUnit citext,
  SellByUnit citext, VendSID bigint, VendCode citext, VendName citext, DeptSID bigint,
  DeptCode citext, DeptName citext, Desc1 citext, Desc2 citext, DescWeb citext, Attr citext,
  Size citext, IsEcommerce smallint, OnlineStoreNames citext, QBFSStatus integer, QBListID citext,
  QBName citext, QBIncomeListID citext, QBCOGSListID citext, QBAssetListID citext,
  QBIncomeName citext, QBCOGSName citext, QBAssetName citext, UPC bigint, ALU citext,
  WebItem smallint, WebItemNo integer, WebSKU citext, Manufacturer citext, Weight numeric,
  Length numeric, Width numeric, Height numeric, Cost numeric, LastCost numeric, ExtCost numeric,
  CompanyOHQty numeric, QtyStore1 numeric, QtyStore2 numeric, QtyStore3 numeric, QtyStore4 numeric,
  QtyStore5 numeric, QtyStore6 numeric, QtyStore7 numeric, QtyStore8 numeric, QtyStore9 numeric,
  QtyStore10 numeric, QtyStore11 numeric, QtyStore12 numeric, QtyStore13 numeric,
  QtyStore14 numeric, QtyStore15 numeric, QtyStore16 numeric, QtyStore17 numeric,
  QtyStore18 numeric, QtyStore19 numeric, QtyStore20 numeric, CustOrdQty numeric, HeldQty numeric,
  PendingQty numeric, AvailQty numeric, MSRP numeric, OldInvnPrc numeric, Price1 numeric,
  Price2 numeric, Price3 numeric, Price4 numeric, Price5 numeric, Price6 numeric, CmpMin numeric,
  TotO_O numeric, StExchStatus integer, LastSale timestamp, LastRecvd timestamp, LastEdit timestamp,
  CreationDate timestamp, FirstActivity timestamp, IsMobile smallint, MobileId bigint,
  LastUpdateMobile timestamp, MobileSyncToken integer, MobileSyncStatus integer);
CREATE TABLE InventoryHistory (
  HistorySID bigint PRIMARY KEY, ItemSID bigint NOT NULL, DocSID bigint NOT NULL, Store integer NOT NULL,
  DocNumber integer, DocType integer, DocTxnStatus integer, Purged smallint, DocDetails citext,
  QtyNew numeric, QtyDiff numeric, CostNew numeric, CostDiff numeric, ExtPrice numeric, DocDate timestamp);
CREATE TABLE InventoryStatistics (
  ItemSID bigint PRIMARY KEY, This_Qty_Value numeric, Last_Qty_Value numeric, This_Profit_Value numeric,
  Last_Profit_Value numeric, This_Sales_Value numeric, Last_Sales_Value numeric, This_Turn_Value numeric,
  Last_Turn_Value numeric, This_AvgQty_Value numeric, Last_AvgQty_Value numeric,
  This_AvgCost_Value numeric, Last_AvgCost_Value numeric);
CREATE TABLE InventoryLongDesc (ItemSID bigint PRIMARY KEY, Desc2 citext);
CREATE TABLE InventoryStore (
  ItemSID bigint, Store integer, OrderedQty numeric, CustOrdQty numeric, HeldQty numeric,
  PendingQty numeric, CustOrdQtyRem numeric, HeldQtyRem numeric, PendQtyRem numeric,
  ReorderPoint numeric, ReorderNotNull smallint, PRIMARY KEY (ItemSID, Store));
CREATE TABLE InventoryPictures (ItemSID bigint, PictureNum integer, DataState integer, PRIMARY KEY (ItemSID, PictureNum));
CREATE TABLE InventoryVendor (
  ItemSID bigint, VendorPos integer, VendSID bigint, VendName citext, UPC bigint, ALU citext,
  OrderCost numeric, PRIMARY KEY (ItemSID, VendorPos));

CREATE TABLE Customer (
  SID bigint PRIMARY KEY, Type citext, Title citext, FName citext, LName citext, IsCompany smallint,
  Company citext, Address1 citext, Address2 citext, City citext, State citext, ZIP citext,
  Country citext, ShipAddrName citext, ShipCompany citext, ShipFullName citext, ShipAddress citext,
  ShipAddress2 citext, ShipCity citext, ShipState citext, ShipZIP citext, ShipCountry citext,
  Phone1 citext, Phone2 citext, Phone3 citext, Phone4 citext, Email citext, Comments citext,
  UDF1 citext, UDF2 citext, UDF3 citext, UDF4 citext, UDF5 citext, UDF6 citext, UDF7 citext,
  TaxArea citext, DataState integer, Store integer, PriceLevel integer, DiscType integer,
  TrackRewards smallint, CustomerID citext, EarnBalance numeric, RewardSales numeric,
  RewardEarned numeric, RewardUsed numeric, EarnStart timestamp, RewardCount integer,
  RewardMargin numeric, WebNumber integer, WebFullNumber citext, EmailNotify smallint, AR smallint,
  UseAccCharge smallint, AcceptChecks smallint, DefaultShipTo integer, NoShipToBill smallint,
  QBFSStatus integer, QBListID citext, QBName citext, CreditLimit numeric, CreditUsed numeric,
  Credit30Overdue numeric, Credit60Overdue numeric, Credit90Overdue numeric, DiscAllowed numeric,
  StExchStatus integer, LastSale timestamp, LastEdit timestamp, CreationDate timestamp);
CREATE TABLE CustomerStatistics (CustSID bigint PRIMARY KEY, This_Profit_Value numeric, This_Sales_Value numeric);
CREATE TABLE Employee (SID bigint PRIMARY KEY, LoginName citext);

CREATE TABLE EMVParameter (
  ID integer PRIMARY KEY, DeviceSerialNumber citext, Content citext, Timestamp citext,
  IsContactLess smallint, DeviceName citext);
-- SQL Anywhere's DEFAULT AUTOINCREMENT: one more than the largest ID, also after an explicit ID.
CREATE FUNCTION emvparameter_next_id() RETURNS integer LANGUAGE sql AS 'SELECT coalesce(max(ID), 0) + 1 FROM qbpos.EMVParameter';
ALTER TABLE EMVParameter ALTER ID SET DEFAULT emvparameter_next_id();
CREATE TABLE WorkstationInfo (
  ComputerName citext PRIMARY KEY, WSNo integer, Preference citext, AuthMigrated smallint,
  PreMFACounters citext);
CREATE TABLE WorkstationLayout (ComputerName citext, Area citext, Layout citext, PRIMARY KEY (ComputerName, Area));
CREATE TABLE QuickPickGroup (SID bigint PRIMARY KEY, DataState integer, CreationDate timestamp);
CREATE TABLE QuickPickItem (SID bigint, ItemPos integer, ItemSID bigint, PRIMARY KEY (SID, ItemPos));
CREATE TABLE KeyValueStorage (EntryKey citext PRIMARY KEY, Value citext);
CREATE TABLE Department (
  SID bigint PRIMARY KEY, DataState integer, DeptName citext, DeptCode citext, MobileId bigint,
  MobileSyncToken integer, MobileSyncStatus integer, LastUpdateMobile timestamp);
CREATE TABLE NavigationTrace (
  SID bigint PRIMARY KEY, DataState integer, CreationDate timestamp, Area citext, ComputerName citext,
  DocSID bigint, LeftBehind smallint, Caption citext, Extras citext);
CREATE TABLE PaymentsAuthData (
  SID bigint PRIMARY KEY, EmployeeSID bigint, WebLogin citext, UserID citext, WSInfo citext,
  CreatedDTTM timestamp, LastModifiedDTTM timestamp);

CREATE TABLE Receipt (
  SID bigint PRIMARY KEY, ReceiptNum integer, Store integer, Workstation integer, TenderType integer,
  Cashier citext, Total numeric, ReceiptDate timestamp, ReceiptTime timestamp, TaxAmount numeric,
  BillToSID bigint, DataState integer, IsMobile smallint, CreationDate timestamp);
CREATE TABLE ReceiptShipTo (SID bigint PRIMARY KEY, ShipCarrier integer);
CREATE TABLE EftRecord (
  EftSID bigint PRIMARY KEY, ReceiptSID bigint, EftCardNumber citext, EftCrdType integer,
  EftStatus integer, EftAuth citext, EftMisc citext, EftAmount numeric);
CREATE TABLE DocumentDesigns (Type integer, DesignFileName citext, ImageName citext, DesignText citext);
CREATE TABLE MTLReceiptProcess (
  TxnID citext PRIMARY KEY, AuthCode citext, ComputerIdentifier citext, CreationDate timestamp,
  ModifiedDate timestamp, DataState integer, DocumentID citext, MTLSyncStatus integer, RetryCount integer);

CREATE VIEW sysobjects AS
  SELECT table_name::citext AS name, 'U'::varchar AS type FROM information_schema.tables
  WHERE table_schema = 'qbpos' AND table_type = 'BASE TABLE';
