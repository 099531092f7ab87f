-- 10_hotel.sql: hotel bookings, rooms, cancellation policies and quotations.
-- Re-runnable: tables IF NOT EXISTS, each procedure dropped before it is created.
-- HBK_BKINGSEQ is the booking reference number (BRN, "Id" in the B2B_ calls);
-- HRD_RMDTLSEQ is a room row (RoomDetailsID); HCD_CANCELLATIONID a cancellation policy row.

-- One row per hotel booking.
CREATE TABLE IF NOT EXISTS HTL_BookingDetails (
  HBK_BKINGSEQ              INT AUTO_INCREMENT PRIMARY KEY,
  HBK_TMID                  VARCHAR(50),          -- the front end's booking id (BRNID)
  HBK_USERID                VARCHAR(50),
  HBK_AGENCYID              VARCHAR(50),
  HBK_BRANCHID              VARCHAR(50),
  HBK_DESTINATION           VARCHAR(200),
  HBK_CHECKIN               DATETIME,
  HBK_CHECKOUT              DATETIME,
  HBK_GUESTNAME             VARCHAR(200),
  HBK_NOOFROOMS             INT,
  HBK_ADULTS                INT,
  HBK_CHILDREN              INT,
  HBK_NATIONALITY           VARCHAR(100),
  HBK_HOTELNAME             VARCHAR(300),
  HBK_ROOMTYPE              VARCHAR(300),
  HBK_BOARDTYPE             VARCHAR(200),
  HBK_HOTELCODE             VARCHAR(100),
  HBK_RATEPLANCODE          VARCHAR(200),
  HBK_ROOMTYPECODE          VARCHAR(200),
  HBK_SESSIONID             VARCHAR(200),
  HBK_EMAILID               VARCHAR(200),
  HBK_PHONENO               VARCHAR(50),
  HBK_ADDRESS               VARCHAR(500),
  HBK_CITY                  VARCHAR(100),
  HBK_STATE                 VARCHAR(100),
  HBK_COUNTRY               VARCHAR(100),
  HBK_ZIPCODE               VARCHAR(20),
  HBK_RESERVATIONID         VARCHAR(100),
  HBK_BOOKINGDATE           DATETIME,
  HBK_BOOKINGTIMEZONE       DATETIME,
  HBK_CANCELLATIONDATE      DATETIME,
  HBK_BRANCHCURRENCY        VARCHAR(10),
  HBK_BOOKINGAMOUNT         DECIMAL(18,2),
  HBK_REFUNDAMOUNT          DECIMAL(18,2),
  HBK_SUPPLIER              VARCHAR(100),         -- VendorId
  HBK_QUOTENO               VARCHAR(50),
  HBK_AGENCYREMARK          TEXT,
  HBK_SUPPLIERREMARK        TEXT,
  HBK_CONTRACTREMARK        TEXT,
  HBK_INVOICETHROUGH        VARCHAR(50),
  HBK_HOTELADDRESS          VARCHAR(500),
  HBK_HOTELCITY             VARCHAR(100),
  HBK_HOTELCOUNTRY          VARCHAR(100),
  HBK_HOTELCONTACTNO        VARCHAR(50),
  HBK_HOTELRATING           VARCHAR(20),
  HBK_LONGITUDE             VARCHAR(50),
  HBK_LATITUDE              VARCHAR(50),
  HBK_BKINGMODE             VARCHAR(50),          -- payment method
  HBK_STATUS                VARCHAR(50) NOT NULL DEFAULT 'Pending',  -- Hold, Confirmed, Cancelled...
  HBK_REMARK                TEXT,
  HBK_BANKCHARGES           VARCHAR(20),
  HBK_BANKCHARGESVALUE      DECIMAL(18,2),
  HBK_PGCHARGES             VARCHAR(20),
  HBK_PGCHARGESVAL          DECIMAL(18,2),
  HBK_DISPLAYEDSELLINGPRICE DECIMAL(18,2),
  HBK_RESAMOUNT             DECIMAL(18,2),
  HBK_COSTTOAGN             DECIMAL(18,2),
  HBK_COSTTOCUS             DECIMAL(18,2),
  HBK_CREATEDDATE           DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  HBK_UPDATEDBY             VARCHAR(50),
  HBK_UPDATEDDATE           DATETIME,
  KEY IX_HBK_AGENCY (HBK_AGENCYID, HBK_BRANCHID),
  KEY IX_HBK_TMID (HBK_TMID)
);

-- One row per booked room (and its lead guest) of a booking.
CREATE TABLE IF NOT EXISTS HTL_RoomDetails (
  HRD_RMDTLSEQ          INT AUTO_INCREMENT PRIMARY KEY,
  HRD_BKINGSEQ          INT NOT NULL,             -- BRN
  HRD_BRNID             VARCHAR(50),
  HRD_HOTELCODE         VARCHAR(100),
  HRD_ROOMNO            INT NOT NULL,
  HRD_TITLE             VARCHAR(20),
  HRD_FIRSTNAME         VARCHAR(100),
  HRD_LASTNAME          VARCHAR(100),
  HRD_ISCHILD           TINYINT(1) NOT NULL DEFAULT 0,
  HRD_AGE               VARCHAR(10),
  HRD_BOOKINGID         VARCHAR(100),
  HRD_CONFNUMBER        VARCHAR(100),             -- supplier confirmation number
  HRD_CANCELLATIONID    VARCHAR(100),
  HRD_CANCELLATIONNUMBER VARCHAR(100),
  HRD_SUPPLIERNAME      VARCHAR(100),
  HRD_SUPPLIERCURRENCY  VARCHAR(10),
  HRD_SUPPLIERAMOUNT    DECIMAL(18,2),
  HRD_SUPPLIERMARKUP    VARCHAR(20),
  HRD_SUPPLIERMARKUPVALUE DECIMAL(18,2),
  HRD_BRANCHCURRENCY    VARCHAR(10),
  HRD_CURRENCYAMOUNT    DECIMAL(18,2),
  HRD_USERMARKUP        DECIMAL(18,2),
  HRD_AGENCYMARKUP      DECIMAL(18,2),
  HRD_COSTTOAGENT       DECIMAL(18,2),
  HRD_COSTTOSUPPLIER    DECIMAL(18,2),
  HRD_COSTTOCUSTOMER    DECIMAL(18,2),
  HRD_LANVETIXINCOME    DECIMAL(18,2),
  HRD_AGENTINCOME       DECIMAL(18,2),
  HRD_BRANCHMARKUP      DECIMAL(18,2),
  HRD_BRANCHINCOME      DECIMAL(18,2),
  HRD_PAYMENTMETHOD     VARCHAR(50),
  HRD_STATUS            VARCHAR(50),
  HRD_BKSTATUS          VARCHAR(50),
  HRD_ROE               DECIMAL(18,6),
  HRD_CREATEDDATE       DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  HRD_UPDATEDBY         VARCHAR(50),
  HRD_UPDATEDDATE       DATETIME,
  KEY IX_HRD_BOOKING (HRD_BKINGSEQ, HRD_ROOMNO)
);

-- Cancellation policy per booked room.
CREATE TABLE IF NOT EXISTS HTL_CancellationDetails (
  HCD_CANCELLATIONID        INT AUTO_INCREMENT PRIMARY KEY,
  HCD_BKINGSEQ              INT NOT NULL,         -- BRN
  HCD_BRNID                 VARCHAR(50),
  HCD_HOTELCODE             VARCHAR(100),
  HCD_RMDTLSEQ              INT,                  -- RoomDetailsID
  HCD_CANCELPOLICY          TEXT,
  HCD_TMCANCELPOLICY        TEXT,
  HCD_CANCELLATIONDEADLINE  DATETIME,
  HCD_BOOKINGCURRENCY       VARCHAR(10),
  HCD_NIGHTRATETOTAL        DECIMAL(18,2),
  HCD_SURCHARGETOTAL        DECIMAL(18,2),
  HCD_OTHERAMOUNT           DECIMAL(18,2),
  HCD_CANCELLATIONAMOUNT    DECIMAL(18,2),
  HCD_BOOKINGID             VARCHAR(100),
  HCD_CONFNUMBER            VARCHAR(100),
  HCD_PAYMENTMETHOD         VARCHAR(50),
  HCD_CANCELLATIONNUMBER    VARCHAR(100),
  HCD_CREATEDDATE           DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  HCD_UPDATEDDATE           DATETIME,
  KEY IX_HCD_BOOKING (HCD_BKINGSEQ)
);

-- Quotations sent to a customer.
CREATE TABLE IF NOT EXISTS QuotationMaster (
  QuoteID      INT AUTO_INCREMENT PRIMARY KEY,
  UserID       VARCHAR(50),
  EMailID      VARCHAR(200),
  FirstName    VARCHAR(100),
  CheckIn      VARCHAR(30),
  QuotedDt     VARCHAR(30),
  QuoteFileId  VARCHAR(200),
  City         VARCHAR(100),
  HotelName    VARCHAR(300),
  Status       VARCHAR(50),
  CreatedDate  DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

-- Text from the front end to DATETIME: 'dd/MM/yyyy[ HH:mm[:ss]]' or ISO / 'yyyy/MM/dd HH:mm:ss'; '' gives NULL.
DROP FUNCTION IF EXISTS HTL_ToDateTime //
CREATE FUNCTION HTL_ToDateTime(p VARCHAR(50)) RETURNS DATETIME DETERMINISTIC
BEGIN
  IF p IS NULL OR TRIM(p) = '' THEN RETURN NULL; END IF;
  IF TRIM(p) REGEXP '^[0-9]{1,2}/[0-9]{1,2}/[0-9]{4}' THEN
    RETURN STR_TO_DATE(TRIM(p), IF(LENGTH(TRIM(p)) > 10, '%d/%m/%Y %H:%i:%s', '%d/%m/%Y'));
  END IF;
  RETURN CAST(TRIM(p) AS DATETIME);
END //

-- ---------------------------------------------------------------- bookings and rooms

-- InsertHotelBookingDetails: stores a booking; answers its new BRN.
DROP PROCEDURE IF EXISTS B2B_InsertHotelBookingDetails //
CREATE PROCEDURE B2B_InsertHotelBookingDetails(
  UserID VARCHAR(50), BRNID VARCHAR(50), Destination VARCHAR(200), CheckIn VARCHAR(30), CheckOut VARCHAR(30),
  GuestName VARCHAR(200), NumberOfRooms VARCHAR(10), Adults VARCHAR(10), Children VARCHAR(10),
  GuestNationality VARCHAR(100), HotelName VARCHAR(300), RoomType VARCHAR(300), BoardType VARCHAR(200),
  HotelCode VARCHAR(100), RatePlanCode VARCHAR(200), RoomTypeCode VARCHAR(200), SessionID VARCHAR(200),
  EmailID VARCHAR(200), PhoneNumber VARCHAR(50), Address VARCHAR(500), City VARCHAR(100), State VARCHAR(100),
  Country VARCHAR(100), ZipCode VARCHAR(20), ReservationID VARCHAR(100), BookingDate VARCHAR(30),
  BookingTimeZone VARCHAR(30), CancellationDate VARCHAR(30), BranchID VARCHAR(50), AgencyID VARCHAR(50),
  BranchCurrency VARCHAR(10), BookingAmount VARCHAR(30), RefundAmount VARCHAR(30), VendorId VARCHAR(100),
  QuoteNo VARCHAR(50), AgencyRemark TEXT, SupplierRemark TEXT, ContractRemark TEXT, InvoiceThrough VARCHAR(50),
  HotelAddress VARCHAR(500), HotelCity VARCHAR(100), HotelCountry VARCHAR(100), HotelContactNo VARCHAR(50),
  HotelRating VARCHAR(20), Longitude VARCHAR(50), Latitude VARCHAR(50))
BEGIN
  INSERT INTO HTL_BookingDetails (HBK_USERID, HBK_TMID, HBK_DESTINATION, HBK_CHECKIN, HBK_CHECKOUT, HBK_GUESTNAME,
    HBK_NOOFROOMS, HBK_ADULTS, HBK_CHILDREN, HBK_NATIONALITY, HBK_HOTELNAME, HBK_ROOMTYPE, HBK_BOARDTYPE,
    HBK_HOTELCODE, HBK_RATEPLANCODE, HBK_ROOMTYPECODE, HBK_SESSIONID, HBK_EMAILID, HBK_PHONENO, HBK_ADDRESS,
    HBK_CITY, HBK_STATE, HBK_COUNTRY, HBK_ZIPCODE, HBK_RESERVATIONID, HBK_BOOKINGDATE, HBK_BOOKINGTIMEZONE,
    HBK_CANCELLATIONDATE, HBK_BRANCHID, HBK_AGENCYID, HBK_BRANCHCURRENCY, HBK_BOOKINGAMOUNT, HBK_REFUNDAMOUNT,
    HBK_SUPPLIER, HBK_QUOTENO, HBK_AGENCYREMARK, HBK_SUPPLIERREMARK, HBK_CONTRACTREMARK, HBK_INVOICETHROUGH,
    HBK_HOTELADDRESS, HBK_HOTELCITY, HBK_HOTELCOUNTRY, HBK_HOTELCONTACTNO, HBK_HOTELRATING, HBK_LONGITUDE,
    HBK_LATITUDE)
  VALUES (UserID, BRNID, Destination, HTL_ToDateTime(CheckIn), HTL_ToDateTime(CheckOut), GuestName,
    NULLIF(NumberOfRooms, ''), NULLIF(Adults, ''), NULLIF(Children, ''), GuestNationality, HotelName, RoomType, BoardType,
    HotelCode, RatePlanCode, RoomTypeCode, SessionID, EmailID, PhoneNumber, Address,
    City, State, Country, ZipCode, ReservationID, HTL_ToDateTime(BookingDate), HTL_ToDateTime(BookingTimeZone),
    HTL_ToDateTime(CancellationDate), BranchID, AgencyID, BranchCurrency, NULLIF(BookingAmount, ''), NULLIF(RefundAmount, ''),
    VendorId, QuoteNo, AgencyRemark, SupplierRemark, ContractRemark, InvoiceThrough,
    HotelAddress, HotelCity, HotelCountry, HotelContactNo, HotelRating, Longitude,
    Latitude);
  SELECT LAST_INSERT_ID() AS BRN, BRNID AS BRNID;
END //

-- InsertHotelRoomDetails: stores one room of a booking; answers its RoomDetailsID.
DROP PROCEDURE IF EXISTS B2B_InsertHotelRoomDetails //
CREATE PROCEDURE B2B_InsertHotelRoomDetails(
  BRN VARCHAR(20), BRNID VARCHAR(50), HotelCode VARCHAR(100), RoomNo INT, Title VARCHAR(20), FirstName VARCHAR(100),
  LastName VARCHAR(100), IsChild VARCHAR(10), Age VARCHAR(10), BookingID VARCHAR(100), ConfirmationNumber VARCHAR(100),
  CancellationID VARCHAR(100), SupplierName VARCHAR(100), SupplierCurrency VARCHAR(10), SupplierAmount VARCHAR(30),
  SupplierMarkup VARCHAR(20), SupplierMarkupValue VARCHAR(30), BranchCurrency VARCHAR(10), CurrencyAmount VARCHAR(30),
  UserMarkup VARCHAR(30), AgencyMarkup VARCHAR(30), CostToAgent VARCHAR(30), CostToSupplier VARCHAR(30),
  CostToCustomer VARCHAR(30), LanvetixIncome VARCHAR(30), BranchMarkup VARCHAR(30), BranchIncome VARCHAR(30),
  AgentIncome VARCHAR(30))
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_BookingDetails WHERE HBK_BKINGSEQ = BRN) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No hotel booking with this BRN';
  END IF;
  INSERT INTO HTL_RoomDetails (HRD_BKINGSEQ, HRD_BRNID, HRD_HOTELCODE, HRD_ROOMNO, HRD_TITLE, HRD_FIRSTNAME,
    HRD_LASTNAME, HRD_ISCHILD, HRD_AGE, HRD_BOOKINGID, HRD_CONFNUMBER, HRD_CANCELLATIONID, HRD_SUPPLIERNAME,
    HRD_SUPPLIERCURRENCY, HRD_SUPPLIERAMOUNT, HRD_SUPPLIERMARKUP, HRD_SUPPLIERMARKUPVALUE, HRD_BRANCHCURRENCY,
    HRD_CURRENCYAMOUNT, HRD_USERMARKUP, HRD_AGENCYMARKUP, HRD_COSTTOAGENT, HRD_COSTTOSUPPLIER, HRD_COSTTOCUSTOMER,
    HRD_LANVETIXINCOME, HRD_AGENTINCOME, HRD_BRANCHMARKUP, HRD_BRANCHINCOME)
  VALUES (BRN, BRNID, HotelCode, RoomNo, Title, FirstName,
    LastName, IF(LOWER(TRIM(IsChild)) IN ('1', 'true'), 1, 0), Age, BookingID, ConfirmationNumber, CancellationID, SupplierName,
    SupplierCurrency, NULLIF(SupplierAmount, ''), SupplierMarkup, NULLIF(SupplierMarkupValue, ''), BranchCurrency,
    NULLIF(CurrencyAmount, ''), NULLIF(UserMarkup, ''), NULLIF(AgencyMarkup, ''), NULLIF(CostToAgent, ''),
    NULLIF(CostToSupplier, ''), NULLIF(CostToCustomer, ''),
    NULLIF(LanvetixIncome, ''), NULLIF(AgentIncome, ''), NULLIF(BranchMarkup, ''), NULLIF(BranchIncome, ''));
  SELECT LAST_INSERT_ID() AS RoomDetailsID, BRN AS BRN, RoomNo AS RoomNo;
END //

-- GetHotelBookingDetails: a booking by its BRN (@Id), under the names the insert takes;
-- table 1 its rooms, table 2 its cancellation policies.
DROP PROCEDURE IF EXISTS B2B_GetHotelBookingDetails //
CREATE PROCEDURE B2B_GetHotelBookingDetails(Id INT)
BEGIN
  SELECT HBK_BKINGSEQ AS BRN, HBK_TMID AS BRNID, HBK_USERID AS UserID, HBK_AGENCYID AS AgencyID,
    HBK_BRANCHID AS BranchID, HBK_DESTINATION AS Destination, HBK_CHECKIN AS CheckIn, HBK_CHECKOUT AS CheckOut,
    HBK_GUESTNAME AS GuestName, HBK_NOOFROOMS AS NumberOfRooms, HBK_ADULTS AS Adults, HBK_CHILDREN AS Children,
    HBK_NATIONALITY AS GuestNationality, HBK_HOTELNAME AS HotelName, HBK_ROOMTYPE AS RoomType,
    HBK_BOARDTYPE AS BoardType, HBK_HOTELCODE AS HotelCode, HBK_RATEPLANCODE AS RatePlanCode,
    HBK_ROOMTYPECODE AS RoomTypeCode, HBK_SESSIONID AS SessionID, HBK_EMAILID AS EmailID,
    HBK_PHONENO AS PhoneNumber, HBK_ADDRESS AS Address, HBK_CITY AS City, HBK_STATE AS State,
    HBK_COUNTRY AS Country, HBK_ZIPCODE AS ZipCode, HBK_RESERVATIONID AS ReservationID,
    HBK_BOOKINGDATE AS BookingDate, HBK_BOOKINGTIMEZONE AS BookingTimeZone, HBK_CANCELLATIONDATE AS CancellationDate,
    HBK_BRANCHCURRENCY AS BranchCurrency, HBK_BOOKINGAMOUNT AS BookingAmount, HBK_REFUNDAMOUNT AS RefundAmount,
    HBK_SUPPLIER AS VendorId, HBK_QUOTENO AS QuoteNo, HBK_AGENCYREMARK AS AgencyRemark,
    HBK_SUPPLIERREMARK AS SupplierRemark, HBK_CONTRACTREMARK AS ContractRemark, HBK_INVOICETHROUGH AS InvoiceThrough,
    HBK_HOTELADDRESS AS HotelAddress, HBK_HOTELCITY AS HotelCity, HBK_HOTELCOUNTRY AS HotelCountry,
    HBK_HOTELCONTACTNO AS HotelContactNo, HBK_HOTELRATING AS HotelRating, HBK_LONGITUDE AS Longitude,
    HBK_LATITUDE AS Latitude, HBK_BKINGMODE AS PaymentMethod, HBK_STATUS AS Status, HBK_REMARK AS Remark,
    HBK_CREATEDDATE AS CreatedDate
  FROM HTL_BookingDetails WHERE HBK_BKINGSEQ = Id;
  SELECT HRD_RMDTLSEQ AS RoomDetailsID, HRD_BKINGSEQ AS BRN, HRD_BRNID AS BRNID, HRD_HOTELCODE AS HotelCode,
    HRD_ROOMNO AS RoomNo, HRD_TITLE AS Title, HRD_FIRSTNAME AS FirstName, HRD_LASTNAME AS LastName,
    HRD_ISCHILD AS IsChild, HRD_AGE AS Age, HRD_BOOKINGID AS BookingID, HRD_CONFNUMBER AS ConfirmationNumber,
    HRD_CANCELLATIONID AS CancellationID, HRD_CANCELLATIONNUMBER AS CancellationNumber,
    HRD_SUPPLIERNAME AS SupplierName, HRD_SUPPLIERCURRENCY AS SupplierCurrency, HRD_SUPPLIERAMOUNT AS SupplierAmount,
    HRD_SUPPLIERMARKUP AS SupplierMarkup, HRD_SUPPLIERMARKUPVALUE AS SupplierMarkupValue,
    HRD_BRANCHCURRENCY AS BranchCurrency, HRD_CURRENCYAMOUNT AS CurrencyAmount, HRD_USERMARKUP AS UserMarkup,
    HRD_AGENCYMARKUP AS AgencyMarkup, HRD_COSTTOAGENT AS CostToAgent, HRD_COSTTOSUPPLIER AS CostToSupplier,
    HRD_COSTTOCUSTOMER AS CostToCustomer, HRD_LANVETIXINCOME AS LanvetixIncome, HRD_AGENTINCOME AS AgentIncome,
    HRD_BRANCHMARKUP AS BranchMarkup, HRD_BRANCHINCOME AS BranchIncome, HRD_PAYMENTMETHOD AS PaymentMethod,
    HRD_STATUS AS Status, HRD_BKSTATUS AS BookingStatus, HRD_ROE AS ROE
  FROM HTL_RoomDetails WHERE HRD_BKINGSEQ = Id ORDER BY HRD_ROOMNO, HRD_RMDTLSEQ;
  SELECT HCD_CANCELLATIONID AS CancellationID, HCD_BKINGSEQ AS BRN, HCD_BRNID AS BRN_ID, HCD_HOTELCODE AS HotelCode,
    HCD_RMDTLSEQ AS RoomDetailsID, HCD_CANCELPOLICY AS CancelPolicy, HCD_TMCANCELPOLICY AS TMCancelPolicy,
    HCD_CANCELLATIONDEADLINE AS CancellationDeadline, HCD_BOOKINGCURRENCY AS BookingCurrency,
    HCD_NIGHTRATETOTAL AS NightRateTotal, HCD_SURCHARGETOTAL AS SurchargeTotal, HCD_OTHERAMOUNT AS OtherAmount,
    HCD_CANCELLATIONAMOUNT AS CancellationAmount, HCD_BOOKINGID AS BookingID, HCD_CONFNUMBER AS ConfirmationNumber,
    HCD_PAYMENTMETHOD AS PaymentMethod, HCD_CANCELLATIONNUMBER AS CancellationNumber
  FROM HTL_CancellationDetails WHERE HCD_BKINGSEQ = Id ORDER BY HCD_CANCELLATIONID;
END //

-- GetHotelBookingDetailsForAgency: the bookings of agency @Id, newest first.
DROP PROCEDURE IF EXISTS B2B_GetHotelBookingDetailsforAgency //
CREATE PROCEDURE B2B_GetHotelBookingDetailsforAgency(Id INT)
BEGIN
  SELECT HBK_BKINGSEQ AS BRN, HBK_TMID AS BRNID, HBK_USERID AS UserID, HBK_AGENCYID AS AgencyID,
    HBK_BRANCHID AS BranchID, HBK_GUESTNAME AS GuestName, HBK_HOTELNAME AS HotelName, HBK_DESTINATION AS Destination,
    HBK_CHECKIN AS CheckIn, HBK_CHECKOUT AS CheckOut, HBK_NOOFROOMS AS NumberOfRooms,
    HBK_BRANCHCURRENCY AS BranchCurrency, HBK_BOOKINGAMOUNT AS BookingAmount, HBK_BKINGMODE AS PaymentMethod,
    HBK_STATUS AS Status, HBK_BOOKINGDATE AS BookingDate
  FROM HTL_BookingDetails WHERE HBK_AGENCYID = CAST(Id AS CHAR) ORDER BY HBK_BKINGSEQ DESC;
END //

-- GetHTL_BookingDetails: a booking by HBK_BKINGSEQ under its own column names; table 1 its rooms.
DROP PROCEDURE IF EXISTS GetHTL_BookingDetails //
CREATE PROCEDURE GetHTL_BookingDetails(HBK_BKINGSEQ INT)
BEGIN
  SELECT b.* FROM HTL_BookingDetails b WHERE b.HBK_BKINGSEQ = HBK_BKINGSEQ;
  SELECT r.* FROM HTL_RoomDetails r WHERE r.HRD_BKINGSEQ = HBK_BKINGSEQ ORDER BY r.HRD_ROOMNO, r.HRD_RMDTLSEQ;
END //

-- UpdateHotelRoomDetails: the supplier's answer for one room (by BRN and room number); the booking
-- takes the payment method and status. @Count, @BranchID and @Amount are taken and not stored.
DROP PROCEDURE IF EXISTS B2B_UpdateHotelRoomDetails //
CREATE PROCEDURE B2B_UpdateHotelRoomDetails(BRN VARCHAR(20), RoomNo INT, BookingID VARCHAR(100),
  ConfirmationNumber VARCHAR(100), PaymentMethod VARCHAR(50), Status VARCHAR(50), Count INT, BranchID INT,
  Amount DECIMAL(18,2))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_RoomDetails WHERE HRD_BKINGSEQ = BRN AND HRD_ROOMNO = RoomNo) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No such room on this booking';
  END IF;
  UPDATE HTL_RoomDetails SET HRD_BOOKINGID = BookingID, HRD_CONFNUMBER = ConfirmationNumber,
    HRD_PAYMENTMETHOD = PaymentMethod, HRD_STATUS = Status, HRD_UPDATEDDATE = NOW()
  WHERE HRD_BKINGSEQ = BRN AND HRD_ROOMNO = RoomNo;
  UPDATE HTL_BookingDetails SET HBK_BKINGMODE = PaymentMethod, HBK_STATUS = Status, HBK_UPDATEDDATE = NOW()
  WHERE HBK_BKINGSEQ = BRN;
END //

-- UpdateHotelRoomDetailsForExpedia: as above for one room row named by @RoomDetailsID.
DROP PROCEDURE IF EXISTS B2B_UpdateHotelRoomDetailsForExpedia //
CREATE PROCEDURE B2B_UpdateHotelRoomDetailsForExpedia(RoomDetailsID VARCHAR(20), BRN VARCHAR(20), RoomNo INT,
  BookingID VARCHAR(100), ConfirmationNumber VARCHAR(100), PaymentMethod VARCHAR(50), Status VARCHAR(50))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_RoomDetails WHERE HRD_RMDTLSEQ = RoomDetailsID AND HRD_BKINGSEQ = BRN) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No such room on this booking';
  END IF;
  UPDATE HTL_RoomDetails SET HRD_ROOMNO = RoomNo, HRD_BOOKINGID = BookingID, HRD_CONFNUMBER = ConfirmationNumber,
    HRD_PAYMENTMETHOD = PaymentMethod, HRD_STATUS = Status, HRD_UPDATEDDATE = NOW()
  WHERE HRD_RMDTLSEQ = RoomDetailsID AND HRD_BKINGSEQ = BRN;
  UPDATE HTL_BookingDetails SET HBK_BKINGMODE = PaymentMethod, HBK_STATUS = Status, HBK_UPDATEDDATE = NOW()
  WHERE HBK_BKINGSEQ = BRN;
END //

-- UpdateHTL_RoomDetails: one room (by booking and room number); the booking takes
-- the booking mode and the booking status HRD_BKSTATUS.
DROP PROCEDURE IF EXISTS UpdateHTL_RoomDetails //
CREATE PROCEDURE UpdateHTL_RoomDetails(HBK_BKINGSEQ VARCHAR(20), HRD_ROOMNO INT, HRD_BOOKINGID VARCHAR(100),
  HRD_CONFNUMBER VARCHAR(100), HBK_BKINGMODE VARCHAR(50), HRD_STATUS VARCHAR(50), HRD_UPDATEDBY VARCHAR(50),
  HRD_BKSTATUS VARCHAR(50))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_RoomDetails r WHERE r.HRD_BKINGSEQ = HBK_BKINGSEQ AND r.HRD_ROOMNO = HRD_ROOMNO) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No such room on this booking';
  END IF;
  UPDATE HTL_RoomDetails r SET r.HRD_BOOKINGID = HRD_BOOKINGID, r.HRD_CONFNUMBER = HRD_CONFNUMBER,
    r.HRD_PAYMENTMETHOD = HBK_BKINGMODE, r.HRD_STATUS = HRD_STATUS, r.HRD_BKSTATUS = HRD_BKSTATUS,
    r.HRD_UPDATEDBY = HRD_UPDATEDBY, r.HRD_UPDATEDDATE = NOW()
  WHERE r.HRD_BKINGSEQ = HBK_BKINGSEQ AND r.HRD_ROOMNO = HRD_ROOMNO;
  UPDATE HTL_BookingDetails b SET b.HBK_BKINGMODE = HBK_BKINGMODE, b.HBK_STATUS = HRD_BKSTATUS,
    b.HBK_UPDATEDBY = HRD_UPDATEDBY, b.HBK_UPDATEDDATE = NOW()
  WHERE b.HBK_BKINGSEQ = HBK_BKINGSEQ;
END //

-- UpdateHTL_RoomDetailsForExpedia: as above for the room row HRD_RMDTLSEQ.
DROP PROCEDURE IF EXISTS UpdateHTL_RoomDetailsForExpedia //
CREATE PROCEDURE UpdateHTL_RoomDetailsForExpedia(HRD_RMDTLSEQ VARCHAR(20), HBK_BKINGSEQ VARCHAR(20), HRD_ROOMNO INT,
  HRD_BOOKINGID VARCHAR(100), HRD_CONFNUMBER VARCHAR(100), HBK_BKINGMODE VARCHAR(50), HRD_STATUS VARCHAR(50),
  HRD_UPDATEDBY VARCHAR(50), HRD_BKSTATUS VARCHAR(50))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_RoomDetails r WHERE r.HRD_RMDTLSEQ = HRD_RMDTLSEQ AND r.HRD_BKINGSEQ = HBK_BKINGSEQ) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No such room on this booking';
  END IF;
  UPDATE HTL_RoomDetails r SET r.HRD_ROOMNO = HRD_ROOMNO, r.HRD_BOOKINGID = HRD_BOOKINGID,
    r.HRD_CONFNUMBER = HRD_CONFNUMBER, r.HRD_PAYMENTMETHOD = HBK_BKINGMODE, r.HRD_STATUS = HRD_STATUS,
    r.HRD_BKSTATUS = HRD_BKSTATUS, r.HRD_UPDATEDBY = HRD_UPDATEDBY, r.HRD_UPDATEDDATE = NOW()
  WHERE r.HRD_RMDTLSEQ = HRD_RMDTLSEQ AND r.HRD_BKINGSEQ = HBK_BKINGSEQ;
  UPDATE HTL_BookingDetails b SET b.HBK_BKINGMODE = HBK_BKINGMODE, b.HBK_STATUS = HRD_BKSTATUS,
    b.HBK_UPDATEDBY = HRD_UPDATEDBY, b.HBK_UPDATEDDATE = NOW()
  WHERE b.HBK_BKINGSEQ = HBK_BKINGSEQ;
END //

-- UpdateHTL_RoomDetailsForPG: the payment-gateway charges and amounts of a booking.
DROP PROCEDURE IF EXISTS UpdateHTL_RoomDetailsForPG //
CREATE PROCEDURE UpdateHTL_RoomDetailsForPG(HBK_BKINGSEQ VARCHAR(20), HBK_BANKCHARGES VARCHAR(20),
  HBK_BANKCHARGESVALUE VARCHAR(30), HBK_PGCHARGES VARCHAR(20), HBK_PGCHARGESVAL VARCHAR(30),
  HBK_DISPLAYEDSELLINGPRICE VARCHAR(30), HBK_BOOKINGAMOUNT VARCHAR(30), HBK_RESAMOUNT VARCHAR(30),
  HBK_COSTTOAGN VARCHAR(30), HBK_COSTTOCUS VARCHAR(30))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_BookingDetails b WHERE b.HBK_BKINGSEQ = HBK_BKINGSEQ) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No hotel booking with this BRN';
  END IF;
  UPDATE HTL_BookingDetails b SET b.HBK_BANKCHARGES = HBK_BANKCHARGES,
    b.HBK_BANKCHARGESVALUE = NULLIF(HBK_BANKCHARGESVALUE, ''), b.HBK_PGCHARGES = HBK_PGCHARGES,
    b.HBK_PGCHARGESVAL = NULLIF(HBK_PGCHARGESVAL, ''), b.HBK_DISPLAYEDSELLINGPRICE = NULLIF(HBK_DISPLAYEDSELLINGPRICE, ''),
    b.HBK_BOOKINGAMOUNT = NULLIF(HBK_BOOKINGAMOUNT, ''), b.HBK_RESAMOUNT = NULLIF(HBK_RESAMOUNT, ''),
    b.HBK_COSTTOAGN = NULLIF(HBK_COSTTOAGN, ''), b.HBK_COSTTOCUS = NULLIF(HBK_COSTTOCUS, ''), b.HBK_UPDATEDDATE = NOW()
  WHERE b.HBK_BKINGSEQ = HBK_BKINGSEQ;
END //

-- GetHoldBookingsCancellationData: bookings on hold whose first cancellation deadline comes within
-- @CancellationAlertBuffer hours. @Type 'Alert' lists only those whose deadline is still ahead;
-- any other type (to cancel) also lists those already past it. Soonest deadline first.
DROP PROCEDURE IF EXISTS Htl_Usp_GetHoldBookingsCancellationData //
CREATE PROCEDURE Htl_Usp_GetHoldBookingsCancellationData(CancellationAlertBuffer INT, Type VARCHAR(20))
BEGIN
  SELECT b.HBK_BKINGSEQ, b.HBK_TMID, b.HBK_AGENCYID, b.HBK_BRANCHID, b.HBK_USERID, b.HBK_GUESTNAME,
    b.HBK_EMAILID, b.HBK_HOTELNAME, b.HBK_CHECKIN, b.HBK_CHECKOUT, b.HBK_BRANCHCURRENCY, b.HBK_BOOKINGAMOUNT,
    b.HBK_STATUS, d.Deadline AS CancellationDeadline
  FROM HTL_BookingDetails b
  JOIN (SELECT HCD_BKINGSEQ, MIN(HCD_CANCELLATIONDEADLINE) AS Deadline FROM HTL_CancellationDetails
        WHERE HCD_CANCELLATIONDEADLINE IS NOT NULL GROUP BY HCD_BKINGSEQ) d ON d.HCD_BKINGSEQ = b.HBK_BKINGSEQ
  WHERE b.HBK_STATUS = 'Hold'
    AND d.Deadline <= NOW() + INTERVAL IFNULL(CancellationAlertBuffer, 0) HOUR
    AND (IFNULL(Type, '') <> 'Alert' OR d.Deadline > NOW())
  ORDER BY d.Deadline, b.HBK_BKINGSEQ;
END //

-- ChangeStatusHTLToCancel: sets a booking's status; its caller tests the row count for 1, so this
-- is one UPDATE of one row (no NOCOUNT) and a booking already in that status counts 0.
DROP PROCEDURE IF EXISTS B2B_HTLStatusToCancel //
CREATE PROCEDURE B2B_HTLStatusToCancel(BkID VARCHAR(20), UserId VARCHAR(50), Status VARCHAR(50))
BEGIN
  UPDATE HTL_BookingDetails SET HBK_STATUS = Status, HBK_UPDATEDBY = UserId, HBK_UPDATEDDATE = NOW()
  WHERE HBK_BKINGSEQ = BkID AND HBK_STATUS <> Status;
END //

-- ---------------------------------------------------------------- cancellations

-- InsertCancellationDetails: the cancellation policy of one booked room.
DROP PROCEDURE IF EXISTS B2B_InsertHotelCancellationDetails //
CREATE PROCEDURE B2B_InsertHotelCancellationDetails(BRN VARCHAR(20), BRN_ID VARCHAR(50), HotelCode VARCHAR(100),
  RoomDetailsID INT, CancelPolicy TEXT, TMCancelPolicy TEXT, CancellationDeadline VARCHAR(30),
  BookingCurrency VARCHAR(10), NightRateTotal VARCHAR(30), SurchargeTotal VARCHAR(30), OtherAmount VARCHAR(30),
  CancellationAmount VARCHAR(30))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_BookingDetails WHERE HBK_BKINGSEQ = BRN) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No hotel booking with this BRN';
  END IF;
  INSERT INTO HTL_CancellationDetails (HCD_BKINGSEQ, HCD_BRNID, HCD_HOTELCODE, HCD_RMDTLSEQ, HCD_CANCELPOLICY,
    HCD_TMCANCELPOLICY, HCD_CANCELLATIONDEADLINE, HCD_BOOKINGCURRENCY, HCD_NIGHTRATETOTAL, HCD_SURCHARGETOTAL,
    HCD_OTHERAMOUNT, HCD_CANCELLATIONAMOUNT)
  VALUES (BRN, BRN_ID, HotelCode, RoomDetailsID, CancelPolicy,
    TMCancelPolicy, HTL_ToDateTime(CancellationDeadline), BookingCurrency, NULLIF(NightRateTotal, ''), NULLIF(SurchargeTotal, ''),
    NULLIF(OtherAmount, ''), NULLIF(CancellationAmount, ''));
END //

-- GetCancellationDetailsForUpdate: a booking's cancellation rows with the room number of each.
DROP PROCEDURE IF EXISTS B2B_GetCancellationDetailsForUpdate //
CREATE PROCEDURE B2B_GetCancellationDetailsForUpdate(BRN BIGINT)
BEGIN
  SELECT c.HCD_CANCELLATIONID AS CancellationID, c.HCD_BKINGSEQ AS BRN, r.HRD_ROOMNO AS RoomNo
  FROM HTL_CancellationDetails c LEFT JOIN HTL_RoomDetails r ON r.HRD_RMDTLSEQ = c.HCD_RMDTLSEQ
  WHERE c.HCD_BKINGSEQ = BRN ORDER BY c.HCD_CANCELLATIONID;
END //

-- UpdateCancellationDetails: the supplier's booking id, confirmation number and payment method of one row.
DROP PROCEDURE IF EXISTS B2B_UpdateCancellationDetails //
CREATE PROCEDURE B2B_UpdateCancellationDetails(CancellationID BIGINT, BRN BIGINT, BookingID VARCHAR(100),
  ConfirmationNumber VARCHAR(100), PaymentMethod VARCHAR(50))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_CancellationDetails WHERE HCD_CANCELLATIONID = CancellationID AND HCD_BKINGSEQ = BRN) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No such cancellation row on this booking';
  END IF;
  UPDATE HTL_CancellationDetails SET HCD_BOOKINGID = BookingID, HCD_CONFNUMBER = ConfirmationNumber,
    HCD_PAYMENTMETHOD = PaymentMethod, HCD_UPDATEDDATE = NOW()
  WHERE HCD_CANCELLATIONID = CancellationID AND HCD_BKINGSEQ = BRN;
END //

-- UpdateCancellationDetailsForHB: booking id and confirmation number on every cancellation row of a booking.
DROP PROCEDURE IF EXISTS B2B_UpdateCancellationDetailsForHB //
CREATE PROCEDURE B2B_UpdateCancellationDetailsForHB(BRN BIGINT, BookingID VARCHAR(100), ConfirmationNumber VARCHAR(100))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_CancellationDetails WHERE HCD_BKINGSEQ = BRN) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No cancellation rows on this booking';
  END IF;
  UPDATE HTL_CancellationDetails SET HCD_BOOKINGID = BookingID, HCD_CONFNUMBER = ConfirmationNumber,
    HCD_UPDATEDDATE = NOW()
  WHERE HCD_BKINGSEQ = BRN;
END //

-- GetBookingDetailsForCancellation: the booking (table 0) and its rooms with their cancellation
-- policy (table 1).
DROP PROCEDURE IF EXISTS B2B_GetBookingDetailsForCancellation //
CREATE PROCEDURE B2B_GetBookingDetailsForCancellation(BRN BIGINT)
BEGIN
  SELECT HBK_BKINGSEQ AS BRN, HBK_TMID AS BRNID, HBK_AGENCYID AS AgencyID, HBK_BRANCHID AS BranchID,
    HBK_USERID AS UserID, HBK_HOTELCODE AS HotelCode, HBK_HOTELNAME AS HotelName, HBK_GUESTNAME AS GuestName,
    HBK_CHECKIN AS CheckIn, HBK_CHECKOUT AS CheckOut, HBK_NOOFROOMS AS NumberOfRooms,
    HBK_BRANCHCURRENCY AS BranchCurrency, HBK_BOOKINGAMOUNT AS BookingAmount, HBK_SUPPLIER AS VendorId,
    HBK_BKINGMODE AS PaymentMethod, HBK_STATUS AS Status
  FROM HTL_BookingDetails WHERE HBK_BKINGSEQ = BRN;
  SELECT r.HRD_RMDTLSEQ AS RoomDetailsID, r.HRD_ROOMNO AS RoomNo, r.HRD_FIRSTNAME AS FirstName,
    r.HRD_LASTNAME AS LastName, r.HRD_BOOKINGID AS BookingID, r.HRD_CONFNUMBER AS ConfirmationNumber,
    r.HRD_SUPPLIERNAME AS SupplierName, r.HRD_STATUS AS Status, r.HRD_CANCELLATIONNUMBER AS CancellationNumber,
    c.HCD_CANCELLATIONID AS CancellationID, c.HCD_CANCELPOLICY AS CancelPolicy,
    c.HCD_TMCANCELPOLICY AS TMCancelPolicy, c.HCD_CANCELLATIONDEADLINE AS CancellationDeadline,
    c.HCD_BOOKINGCURRENCY AS BookingCurrency, c.HCD_CANCELLATIONAMOUNT AS CancellationAmount
  FROM HTL_RoomDetails r LEFT JOIN HTL_CancellationDetails c ON c.HCD_RMDTLSEQ = r.HRD_RMDTLSEQ
  WHERE r.HRD_BKINGSEQ = BRN ORDER BY r.HRD_ROOMNO, r.HRD_RMDTLSEQ, c.HCD_CANCELLATIONID;
END //

-- UpdateCancellationNumber: the supplier's cancellation number on the rows with this confirmation number.
DROP PROCEDURE IF EXISTS B2B_UpdateCancellationNumber //
CREATE PROCEDURE B2B_UpdateCancellationNumber(ConfirmationNumber VARCHAR(100), BRN BIGINT, CancellationNumber VARCHAR(100))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_RoomDetails WHERE HRD_BKINGSEQ = BRN AND HRD_CONFNUMBER = ConfirmationNumber)
     AND NOT EXISTS (SELECT 1 FROM HTL_CancellationDetails WHERE HCD_BKINGSEQ = BRN AND HCD_CONFNUMBER = ConfirmationNumber) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No room with this confirmation number on this booking';
  END IF;
  UPDATE HTL_RoomDetails SET HRD_CANCELLATIONNUMBER = CancellationNumber, HRD_UPDATEDDATE = NOW()
  WHERE HRD_BKINGSEQ = BRN AND HRD_CONFNUMBER = ConfirmationNumber;
  UPDATE HTL_CancellationDetails SET HCD_CANCELLATIONNUMBER = CancellationNumber, HCD_UPDATEDDATE = NOW()
  WHERE HCD_BKINGSEQ = BRN AND HCD_CONFNUMBER = ConfirmationNumber;
END //

-- UpdateHotelRoomCancellationDetails: ties a room (booking + room number) to its cancellation row,
-- with the rate of exchange used.
DROP PROCEDURE IF EXISTS UpdateHTL_RoomCancellationDetails //
CREATE PROCEDURE UpdateHTL_RoomCancellationDetails(CancellationID VARCHAR(20), RoomNo VARCHAR(10), BRN VARCHAR(20),
  ROE VARCHAR(30), ModifiedUserId VARCHAR(50))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  IF NOT EXISTS (SELECT 1 FROM HTL_RoomDetails WHERE HRD_BKINGSEQ = BRN AND HRD_ROOMNO = RoomNo) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'No such room on this booking';
  END IF;
  UPDATE HTL_RoomDetails SET HRD_CANCELLATIONID = CancellationID, HRD_ROE = NULLIF(ROE, ''),
    HRD_UPDATEDBY = ModifiedUserId, HRD_UPDATEDDATE = NOW()
  WHERE HRD_BKINGSEQ = BRN AND HRD_ROOMNO = RoomNo;
END //

-- ---------------------------------------------------------------- quotations

-- InsertQuotation: one quotation sent to a customer.
DROP PROCEDURE IF EXISTS B2B_sp_Pms_Quotation //
CREATE PROCEDURE B2B_sp_Pms_Quotation(UserID VARCHAR(50), EMailID VARCHAR(200), FirstName VARCHAR(100),
  CheckIn VARCHAR(30), QuotedDt VARCHAR(30), QuoteFileId VARCHAR(200), City VARCHAR(100), HotelName VARCHAR(300),
  Status VARCHAR(50))
  COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO QuotationMaster (UserID, EMailID, FirstName, CheckIn, QuotedDt, QuoteFileId, City, HotelName, Status)
  VALUES (UserID, EMailID, FirstName, CheckIn, QuotedDt, QuoteFileId, City, HotelName, Status);
END //

DELIMITER ;
