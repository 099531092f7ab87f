-- 11_reports.sql: currencies and rates of exchange (ROE), air and hotel suppliers,
-- booking reports, click and e-mail logs.
-- Re-runnable: CREATE TABLE IF NOT EXISTS, ALTER ... ADD COLUMN IF NOT EXISTS, DROP PROCEDURE IF EXISTS.
-- Procedures whose caller tests ExecuteNonQuery for -1 (or ignores it) carry COMMENT 'SET NOCOUNT ON'.

-- ---------------------------------------------------------------------------------------------
-- Currencies and rates of exchange
-- One row per (BaseCurrency, BranchCurrency): 1 BaseCurrency = BranchCurrencyValue BranchCurrency.
-- ---------------------------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS CurrencyMaster (
  CurrencyID          INT AUTO_INCREMENT PRIMARY KEY,
  BaseCurrency        VARCHAR(20)   NOT NULL,
  BranchCurrency      VARCHAR(20)   NOT NULL,
  BranchCurrencyValue DECIMAL(18,6) NOT NULL,
  Remark              VARCHAR(500)  NULL,
  CreatedDate         DATETIME      NOT NULL DEFAULT CURRENT_TIMESTAMP,
  ModifiedDate        DATETIME      NULL,
  UNIQUE KEY UQ_CurrencyMaster_Pair (BaseCurrency, BranchCurrency)
);

-- Currency of each country (CountryMaster, 07_users.sql), read by B2B_GetCurrencyCode and B2B_GetCurrency.
ALTER TABLE CountryMaster ADD COLUMN IF NOT EXISTS CurrencyCode VARCHAR(20) NULL;
UPDATE CountryMaster SET CurrencyCode = CASE CountryCode WHEN 'AE' THEN 'AED' WHEN 'SA' THEN 'SAR'
    WHEN 'IN' THEN 'INR' WHEN 'GB' THEN 'GBP' END
 WHERE CurrencyCode IS NULL AND CountryCode IN ('AE', 'SA', 'IN', 'GB');

DELIMITER //

DROP PROCEDURE IF EXISTS B2B_GetCurrencyMaster //
CREATE PROCEDURE B2B_GetCurrencyMaster()
BEGIN
  SELECT BranchCurrency, BranchCurrencyValue
    FROM CurrencyMaster
   ORDER BY BranchCurrency, CurrencyID;
END //

DROP PROCEDURE IF EXISTS B2B_GetCurrencyMasterDetails //
CREATE PROCEDURE B2B_GetCurrencyMasterDetails()
BEGIN
  SELECT CurrencyID, BaseCurrency, BranchCurrency, BranchCurrencyValue, Remark, CreatedDate, ModifiedDate
    FROM CurrencyMaster
   ORDER BY BaseCurrency, BranchCurrency;
END //

-- The rate for one pair; an empty side lists every rate of the other side.
DROP PROCEDURE IF EXISTS B2B_CurrencyConvertion //
CREATE PROCEDURE B2B_CurrencyConvertion(IN BaseCurrency VARCHAR(20), IN BranchCurrency VARCHAR(20))
BEGIN
  SELECT c.CurrencyID, c.BaseCurrency, c.BranchCurrency, c.BranchCurrencyValue
    FROM CurrencyMaster c
   WHERE (BaseCurrency IS NULL OR BaseCurrency = '' OR c.BaseCurrency = BaseCurrency)
     AND (BranchCurrency IS NULL OR BranchCurrency = '' OR c.BranchCurrency = BranchCurrency)
   ORDER BY c.BaseCurrency, c.BranchCurrency;
END //

-- A country's currency, given only while a rate of exchange is stored for it.
DROP PROCEDURE IF EXISTS B2B_GetCurrencyCode //
CREATE PROCEDURE B2B_GetCurrencyCode(IN CountryCode VARCHAR(10))
BEGIN
  SELECT DISTINCT cm.CurrencyCode
    FROM CountryMaster cm
    JOIN CurrencyMaster c ON c.BranchCurrency = cm.CurrencyCode
   WHERE cm.CountryCode = CountryCode;
END //

DROP PROCEDURE IF EXISTS B2B_GetCurrency //
CREATE PROCEDURE B2B_GetCurrency(IN CountryCode VARCHAR(10))
BEGIN
  SELECT DISTINCT cm.CurrencyCode
    FROM CountryMaster cm
    JOIN CurrencyMaster c ON c.BranchCurrency = cm.CurrencyCode
   WHERE cm.CountryCode = CountryCode;
END //

-- A pair already stored is an error (unique key), reported by the caller as an Exception.
DROP PROCEDURE IF EXISTS InsertROEMaster //
CREATE PROCEDURE InsertROEMaster(IN BaseCurrency VARCHAR(20), IN BranchCurrency VARCHAR(20),
                                 IN BranchCurrencyValue DECIMAL(18,6), IN Remark VARCHAR(500))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO CurrencyMaster (BaseCurrency, BranchCurrency, BranchCurrencyValue, Remark)
  VALUES (BaseCurrency, BranchCurrency, BranchCurrencyValue, Remark);
END //

DROP PROCEDURE IF EXISTS UpdateROEMaster //
CREATE PROCEDURE UpdateROEMaster(IN CurrencyID VARCHAR(20), IN BranchCurrency VARCHAR(20),
                                 IN BranchCurrencyValue DECIMAL(18,6), IN Remark VARCHAR(500))
COMMENT 'SET NOCOUNT ON'
BEGIN
  UPDATE CurrencyMaster c
     SET c.BranchCurrency = COALESCE(NULLIF(BranchCurrency, ''), c.BranchCurrency),
         c.BranchCurrencyValue = BranchCurrencyValue,
         c.Remark = Remark,
         c.ModifiedDate = NOW()
   WHERE c.CurrencyID = CurrencyID;
END //

-- GetROEMaster: one rate by CurrencyID, or all rates when CurrencyID is empty or 0.
DROP PROCEDURE IF EXISTS GetCurrencyMaster //
CREATE PROCEDURE GetCurrencyMaster(IN CurrencyID VARCHAR(20))
BEGIN
  SELECT c.CurrencyID, c.BaseCurrency, c.BranchCurrency, c.BranchCurrencyValue
    FROM CurrencyMaster c
   WHERE (CurrencyID IS NULL OR CurrencyID = '' OR CurrencyID = '0' OR c.CurrencyID = CurrencyID)
   ORDER BY c.CurrencyID;
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Suppliers. One procedure each for read and manage, chosen by QType:
--   SELECT  list (filters: PCC / SuppName, STATUS; empty = any)
--   INSERT  add a supplier (PCC / SuppName unique)
--   UPDATE  change the supplier named by PCC / SuppName; empty values keep what is stored
-- Any other QType is an error. UserId is the user doing the change.
-- ---------------------------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS FLT_SupplierDetails (
  FLT_SupplierID INT AUTO_INCREMENT PRIMARY KEY,
  FLT_PCC        VARCHAR(50)  NOT NULL,
  FLT_Url        VARCHAR(500) NULL,
  FLT_Username   VARCHAR(100) NULL,
  FLT_Password   VARCHAR(100) NULL,
  FLT_STATUS     VARCHAR(20)  NULL,
  FLT_CreatedBy  VARCHAR(50)  NULL,
  FLT_CreatedDate DATETIME    NOT NULL DEFAULT CURRENT_TIMESTAMP,
  FLT_ModifiedBy VARCHAR(50)  NULL,
  FLT_ModifiedDate DATETIME   NULL,
  UNIQUE KEY UQ_FLT_Supplier_PCC (FLT_PCC)
);

CREATE TABLE IF NOT EXISTS HTL_SupplierDetails (
  HTL_SupplierID INT AUTO_INCREMENT PRIMARY KEY,
  HTL_SuppName   VARCHAR(100) NOT NULL,
  HTL_Url        VARCHAR(500) NULL,
  HTL_Username   VARCHAR(100) NULL,
  HTL_Password   VARCHAR(100) NULL,
  HTL_ClIENTID   VARCHAR(100) NULL,
  HTL_STATUS     VARCHAR(20)  NULL,
  HTL_CreatedBy  VARCHAR(50)  NULL,
  HTL_CreatedDate DATETIME    NOT NULL DEFAULT CURRENT_TIMESTAMP,
  HTL_ModifiedBy VARCHAR(50)  NULL,
  HTL_ModifiedDate DATETIME   NULL,
  UNIQUE KEY UQ_HTL_Supplier_Name (HTL_SuppName)
);

DELIMITER //

DROP PROCEDURE IF EXISTS sp_GetAirSupplierDetails //
CREATE PROCEDURE sp_GetAirSupplierDetails(IN FLT_UserId VARCHAR(50), IN FLT_PCC VARCHAR(50),
    IN FLT_STATUS VARCHAR(20), IN FLT_Url VARCHAR(500), IN FLT_Username VARCHAR(100),
    IN FLT_Password VARCHAR(100), IN FLT_QType VARCHAR(20))
COMMENT 'SET NOCOUNT ON'
BEGIN
  CASE UPPER(TRIM(IFNULL(FLT_QType, '')))
    WHEN 'SELECT' THEN
      SELECT s.FLT_SupplierID, s.FLT_PCC, s.FLT_Url, s.FLT_Username, s.FLT_Password, s.FLT_STATUS,
             s.FLT_CreatedBy, s.FLT_CreatedDate, s.FLT_ModifiedBy, s.FLT_ModifiedDate
        FROM FLT_SupplierDetails s
       WHERE (FLT_PCC IS NULL OR FLT_PCC = '' OR s.FLT_PCC = FLT_PCC)
         AND (FLT_STATUS IS NULL OR FLT_STATUS = '' OR s.FLT_STATUS = FLT_STATUS)
       ORDER BY s.FLT_PCC;
    WHEN 'INSERT' THEN
      IF IFNULL(FLT_PCC, '') = '' THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'FLT_PCC is required';
      END IF;
      INSERT INTO FLT_SupplierDetails (FLT_PCC, FLT_Url, FLT_Username, FLT_Password, FLT_STATUS, FLT_CreatedBy)
      VALUES (FLT_PCC, FLT_Url, FLT_Username, FLT_Password, FLT_STATUS, FLT_UserId);
    WHEN 'UPDATE' THEN
      UPDATE FLT_SupplierDetails s
         SET s.FLT_Url      = COALESCE(NULLIF(FLT_Url, ''), s.FLT_Url),
             s.FLT_Username = COALESCE(NULLIF(FLT_Username, ''), s.FLT_Username),
             s.FLT_Password = COALESCE(NULLIF(FLT_Password, ''), s.FLT_Password),
             s.FLT_STATUS   = COALESCE(NULLIF(FLT_STATUS, ''), s.FLT_STATUS),
             s.FLT_ModifiedBy = FLT_UserId,
             s.FLT_ModifiedDate = NOW()
       WHERE s.FLT_PCC = FLT_PCC;
    ELSE
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown FLT_QType';
  END CASE;
END //

DROP PROCEDURE IF EXISTS sp_GetHtlSupplerDetails //
CREATE PROCEDURE sp_GetHtlSupplerDetails(IN HTL_UserId VARCHAR(50), IN HTL_SuppName VARCHAR(100),
    IN HTL_STATUS VARCHAR(20), IN HTL_Url VARCHAR(500), IN HTL_Username VARCHAR(100),
    IN HTL_Password VARCHAR(100), IN HTL_ClIENTID VARCHAR(100), IN HTL_QType VARCHAR(20))
COMMENT 'SET NOCOUNT ON'
BEGIN
  CASE UPPER(TRIM(IFNULL(HTL_QType, '')))
    WHEN 'SELECT' THEN
      SELECT s.HTL_SupplierID, s.HTL_SuppName, s.HTL_Url, s.HTL_Username, s.HTL_Password, s.HTL_ClIENTID,
             s.HTL_STATUS, s.HTL_CreatedBy, s.HTL_CreatedDate, s.HTL_ModifiedBy, s.HTL_ModifiedDate
        FROM HTL_SupplierDetails s
       WHERE (HTL_SuppName IS NULL OR HTL_SuppName = '' OR s.HTL_SuppName = HTL_SuppName)
         AND (HTL_STATUS IS NULL OR HTL_STATUS = '' OR s.HTL_STATUS = HTL_STATUS)
       ORDER BY s.HTL_SuppName;
    WHEN 'INSERT' THEN
      IF IFNULL(HTL_SuppName, '') = '' THEN
        SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'HTL_SuppName is required';
      END IF;
      INSERT INTO HTL_SupplierDetails (HTL_SuppName, HTL_Url, HTL_Username, HTL_Password, HTL_ClIENTID, HTL_STATUS, HTL_CreatedBy)
      VALUES (HTL_SuppName, HTL_Url, HTL_Username, HTL_Password, HTL_ClIENTID, HTL_STATUS, HTL_UserId);
    WHEN 'UPDATE' THEN
      UPDATE HTL_SupplierDetails s
         SET s.HTL_Url      = COALESCE(NULLIF(HTL_Url, ''), s.HTL_Url),
             s.HTL_Username = COALESCE(NULLIF(HTL_Username, ''), s.HTL_Username),
             s.HTL_Password = COALESCE(NULLIF(HTL_Password, ''), s.HTL_Password),
             s.HTL_ClIENTID = COALESCE(NULLIF(HTL_ClIENTID, ''), s.HTL_ClIENTID),
             s.HTL_STATUS   = COALESCE(NULLIF(HTL_STATUS, ''), s.HTL_STATUS),
             s.HTL_ModifiedBy = HTL_UserId,
             s.HTL_ModifiedDate = NOW()
       WHERE s.HTL_SuppName = HTL_SuppName;
    ELSE
      SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown HTL_QType';
  END CASE;
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Click and e-mail logs. An e-mail row is only queued (SentDate stays NULL); nothing is sent.
-- ---------------------------------------------------------------------------------------------
CREATE TABLE IF NOT EXISTS ClickEventLog (
  ClickEventID BIGINT AUTO_INCREMENT PRIMARY KEY,
  Page         VARCHAR(500) NULL,
  ButtonID     VARCHAR(200) NULL,
  UserID       VARCHAR(50)  NULL,
  UserSession  VARCHAR(200) NULL,
  CreatedDate  DATETIME     NOT NULL DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS EmailDetails (
  EmailID     BIGINT AUTO_INCREMENT PRIMARY KEY,
  MailFrom    VARCHAR(500) NULL,
  MailTo      TEXT         NULL,
  Cc          TEXT         NULL,
  Bcc         TEXT         NULL,
  Subject     VARCHAR(1000) NULL,
  MailBody    MEDIUMTEXT   NULL,
  IsBodyHtml  INT          NOT NULL DEFAULT 0,
  Status      INT          NOT NULL DEFAULT 0,
  Remark      VARCHAR(1000) NULL,
  CreatedDate DATETIME     NOT NULL DEFAULT CURRENT_TIMESTAMP,
  SentDate    DATETIME     NULL
);

DELIMITER //

DROP PROCEDURE IF EXISTS InsertClickEventLog //
CREATE PROCEDURE InsertClickEventLog(IN Page VARCHAR(500), IN ButtonID VARCHAR(200),
                                     IN UserID VARCHAR(50), IN UserSession VARCHAR(200))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO ClickEventLog (Page, ButtonID, UserID, UserSession)
  VALUES (Page, ButtonID, UserID, UserSession);
END //

DROP PROCEDURE IF EXISTS InsertEmailDetails //
CREATE PROCEDURE InsertEmailDetails(IN `From` VARCHAR(500), IN `To` TEXT, IN Cc TEXT, IN Bcc TEXT,
    IN Subject VARCHAR(1000), IN MailBody MEDIUMTEXT, IN IsBodyHtml INT, IN Status INT, IN Remark VARCHAR(1000))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO EmailDetails (MailFrom, MailTo, Cc, Bcc, Subject, MailBody, IsBodyHtml, Status, Remark)
  VALUES (`From`, `To`, Cc, Bcc, Subject, MailBody, IsBodyHtml, Status, Remark);
END //

DELIMITER ;

-- ---------------------------------------------------------------------------------------------
-- Reports. Hotel bookings are HTL_BookingDetails / HTL_RoomDetails (10_hotel.sql), agencies and
-- branches AgencyMaster / BranchMaster (06_agency.sql). Transfer and flight bookings are written
-- by other systems into TRF_BookingDetails and FLT_BookingDetails below.
-- Filter rules shared by the reports (an "any" value is NULL, '', 'All' or, for ids, '0'):
--   Flag      1 = back-office user: every agency; 0 = agency user: only the bookings of
--             AgencyCode (none without it); 2 = as 0 and only the bookings LoginUserID made
--   Datetype  2 = check-in / service date, 3 = check-out, otherwise booking date;
--             FromDate..ToDate are whole days, both included
--   Opt       1 = search by reference (TMID, names, confirmation number): dates and status not applied
--   BookingType the agency's AgencyType (B2B, CUG); PaymentType the booking mode
--   PromoApplied / PromoCodeApplied  Yes/1/true = with a promo code, No/0/false = without
-- ---------------------------------------------------------------------------------------------
ALTER TABLE HTL_BookingDetails ADD COLUMN IF NOT EXISTS HBK_PROMOCODE VARCHAR(50) NULL;

CREATE TABLE IF NOT EXISTS TRF_BookingDetails (
  TBK_BKINGSEQ     INT AUTO_INCREMENT PRIMARY KEY,
  TBK_TMID         VARCHAR(50),
  TBK_USERID       VARCHAR(50),
  TBK_AGENCYID     VARCHAR(50),
  TBK_BRANCHID     VARCHAR(50),
  TBK_BOOKINGDATE  DATETIME,
  TBK_SERVICEDATE  DATETIME,
  TBK_COUNTRY      VARCHAR(100),
  TBK_CITY         VARCHAR(100),
  TBK_PICKUP       VARCHAR(300),
  TBK_DROPOFF      VARCHAR(300),
  TBK_TRANSFERTYPE VARCHAR(50),
  TBK_VEHICLE      VARCHAR(100),
  TBK_FIRSTNAME    VARCHAR(100),
  TBK_LASTNAME     VARCHAR(100),
  TBK_ADULTS       INT,
  TBK_CHILDREN     INT,
  TBK_SUPPLIER     VARCHAR(100),
  TBK_CONFNUMBER   VARCHAR(100),
  TBK_CURRENCY     VARCHAR(10),
  TBK_AMOUNT       DECIMAL(18,2),
  TBK_BKINGMODE    VARCHAR(50),
  TBK_STATUS       VARCHAR(50) NOT NULL DEFAULT 'Pending',
  TBK_PROMOCODE    VARCHAR(50),
  TBK_CREATEDDATE  DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY IX_TBK_AGENCY (TBK_AGENCYID, TBK_BRANCHID)
);

CREATE TABLE IF NOT EXISTS FLT_BookingDetails (
  FBK_BKINGSEQ      INT AUTO_INCREMENT PRIMARY KEY,
  FBK_TMID          VARCHAR(50),
  FBK_PNR           VARCHAR(20),
  FBK_USERID        VARCHAR(50),
  FBK_AGENCYID      VARCHAR(50),
  FBK_BRANCHID      VARCHAR(50),
  FBK_BOOKINGDATE   DATETIME,
  FBK_DEPARTUREDATE DATETIME,
  FBK_AIRLINE       VARCHAR(100),
  FBK_ORIGIN        VARCHAR(10),
  FBK_DESTINATION   VARCHAR(10),
  FBK_PAXNAME       VARCHAR(200),
  FBK_SUPPLIER      VARCHAR(100),
  FBK_CURRENCY      VARCHAR(10),
  FBK_AMOUNT        DECIMAL(18,2),
  FBK_STATUS        VARCHAR(50) NOT NULL DEFAULT 'Pending',
  FBK_CREATEDDATE   DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY IX_FBK_AGENCY (FBK_AGENCYID, FBK_BRANCHID)
);

DELIMITER //

DROP FUNCTION IF EXISTS RPT_IsAny //
CREATE FUNCTION RPT_IsAny(p VARCHAR(300)) RETURNS TINYINT DETERMINISTIC
  RETURN p IS NULL OR TRIM(p) IN ('', 'All', '0') //

DROP FUNCTION IF EXISTS RPT_PromoMatch //
CREATE FUNCTION RPT_PromoMatch(p VARCHAR(20), code VARCHAR(50)) RETURNS TINYINT DETERMINISTIC
  RETURN CASE WHEN LOWER(TRIM(IFNULL(p, ''))) IN ('yes', 'y', '1', 'true') THEN IFNULL(code, '') <> ''
              WHEN LOWER(TRIM(IFNULL(p, ''))) IN ('no', 'n', '0', 'false') THEN IFNULL(code, '') = ''
              ELSE 1 END //

-- Day range check: d within FromDate..ToDate (whole days); a missing bound is open.
DROP FUNCTION IF EXISTS RPT_InDays //
CREATE FUNCTION RPT_InDays(d DATETIME, FromDate DATETIME, ToDate DATETIME) RETURNS TINYINT DETERMINISTIC
  RETURN (FromDate IS NULL OR d >= DATE(FromDate)) AND (ToDate IS NULL OR d < DATE(ToDate) + INTERVAL 1 DAY) //

-- The hotel bookings the report filters select, into the session's tmp_RptHotel (BRN).
DROP PROCEDURE IF EXISTS RPT_FilterHotelBookings //
CREATE PROCEDURE RPT_FilterHotelBookings(AgencyCode VARCHAR(50), BranchCode VARCHAR(50), UserID VARCHAR(50),
    Flag INT, Status VARCHAR(50), Datetype INT, FromDate DATETIME, ToDate DATETIME, CityName VARCHAR(100),
    HotelName VARCHAR(300), Opt INT, FName VARCHAR(100), LName VARCHAR(100), TMID VARCHAR(50),
    SupplierConfNumber VARCHAR(100), LoginUserID VARCHAR(50), BookingType VARCHAR(50), PaymentType VARCHAR(50),
    PromoApplied VARCHAR(20))
BEGIN
  DROP TEMPORARY TABLE IF EXISTS tmp_RptHotel;
  CREATE TEMPORARY TABLE tmp_RptHotel (BRN INT PRIMARY KEY);
  INSERT INTO tmp_RptHotel (BRN)
  SELECT b.HBK_BKINGSEQ
    FROM HTL_BookingDetails b
    LEFT JOIN AgencyMaster a ON a.AgencyID = b.HBK_AGENCYID
    LEFT JOIN BranchMaster br ON br.BranchID = b.HBK_BRANCHID
   WHERE (IFNULL(Flag, 0) = 1 OR a.AgencyCode = AgencyCode)
     AND (IFNULL(Flag, 0) <> 2 OR b.HBK_USERID = LoginUserID)
     AND (RPT_IsAny(AgencyCode) OR a.AgencyCode = AgencyCode)
     AND (RPT_IsAny(BranchCode) OR br.BranchCode = BranchCode)
     AND (RPT_IsAny(UserID) OR b.HBK_USERID = UserID)
     AND (IFNULL(Opt, 0) = 1 OR RPT_IsAny(Status) OR b.HBK_STATUS = Status)
     AND (IFNULL(Opt, 0) = 1 OR RPT_InDays(CASE IFNULL(Datetype, 1) WHEN 2 THEN b.HBK_CHECKIN
                                        WHEN 3 THEN b.HBK_CHECKOUT ELSE b.HBK_BOOKINGDATE END, FromDate, ToDate))
     AND (RPT_IsAny(CityName) OR COALESCE(NULLIF(b.HBK_HOTELCITY, ''), b.HBK_DESTINATION) = CityName)
     AND (RPT_IsAny(HotelName) OR b.HBK_HOTELNAME LIKE CONCAT('%', HotelName, '%'))
     AND (RPT_IsAny(TMID) OR b.HBK_TMID = TMID)
     AND (RPT_IsAny(FName) OR EXISTS (SELECT 1 FROM HTL_RoomDetails r
                                       WHERE r.HRD_BKINGSEQ = b.HBK_BKINGSEQ AND r.HRD_FIRSTNAME = FName))
     AND (RPT_IsAny(LName) OR EXISTS (SELECT 1 FROM HTL_RoomDetails r
                                       WHERE r.HRD_BKINGSEQ = b.HBK_BKINGSEQ AND r.HRD_LASTNAME = LName))
     AND (RPT_IsAny(SupplierConfNumber) OR EXISTS (SELECT 1 FROM HTL_RoomDetails r
                                       WHERE r.HRD_BKINGSEQ = b.HBK_BKINGSEQ AND r.HRD_CONFNUMBER = SupplierConfNumber))
     AND (RPT_IsAny(BookingType) OR a.AgencyType = BookingType)
     AND (RPT_IsAny(PaymentType) OR b.HBK_BKINGMODE = PaymentType)
     AND RPT_PromoMatch(PromoApplied, b.HBK_PROMOCODE);
END //

-- One row per hotel booking of tmp_RptHotel, newest first.
DROP PROCEDURE IF EXISTS RPT_HotelBookingRows //
CREATE PROCEDURE RPT_HotelBookingRows()
BEGIN
  SELECT b.HBK_BKINGSEQ AS BRN, b.HBK_TMID AS TMID, b.HBK_BOOKINGDATE AS BookingDate,
         b.HBK_CHECKIN AS CheckIn, b.HBK_CHECKOUT AS CheckOut,
         b.HBK_AGENCYID AS AgencyID, a.AgencyCode, a.AgencyName, b.HBK_BRANCHID AS BranchID, br.BranchCode, br.BranchName,
         b.HBK_USERID AS UserID, b.HBK_GUESTNAME AS GuestName, b.HBK_HOTELCODE AS HotelCode, b.HBK_HOTELNAME AS HotelName,
         COALESCE(NULLIF(b.HBK_HOTELCITY, ''), b.HBK_DESTINATION) AS CityName, b.HBK_HOTELCOUNTRY AS Country,
         b.HBK_NOOFROOMS AS NoOfRooms, b.HBK_ADULTS AS Adults, b.HBK_CHILDREN AS Children,
         b.HBK_BRANCHCURRENCY AS Currency, b.HBK_BOOKINGAMOUNT AS BookingAmount, b.HBK_SUPPLIER AS Supplier,
         (SELECT GROUP_CONCAT(DISTINCT r.HRD_CONFNUMBER ORDER BY r.HRD_ROOMNO SEPARATOR ',')
            FROM HTL_RoomDetails r WHERE r.HRD_BKINGSEQ = b.HBK_BKINGSEQ) AS SupplierConfNumber,
         b.HBK_STATUS AS Status, b.HBK_BKINGMODE AS PaymentType, a.AgencyType AS BookingType,
         b.HBK_PROMOCODE AS PromoCode
    FROM tmp_RptHotel t
    JOIN HTL_BookingDetails b ON b.HBK_BKINGSEQ = t.BRN
    LEFT JOIN AgencyMaster a ON a.AgencyID = b.HBK_AGENCYID
    LEFT JOIN BranchMaster br ON br.BranchID = b.HBK_BRANCHID
   ORDER BY b.HBK_BKINGSEQ DESC;
END //

DROP PROCEDURE IF EXISTS B2B_HotelBookingReportNew //
CREATE PROCEDURE B2B_HotelBookingReportNew(AgencyCode VARCHAR(50), BranchCode VARCHAR(50), UserID VARCHAR(50),
    Flag INT, Status VARCHAR(50), Datetype INT, FromDate DATETIME, ToDate DATETIME, CityName VARCHAR(100),
    HotelName VARCHAR(300), Opt INT, FName VARCHAR(100), LName VARCHAR(100), TMID VARCHAR(50),
    SupplierConfNumber VARCHAR(100), LoginUserID VARCHAR(50), BookingType VARCHAR(50), PaymentType VARCHAR(50))
BEGIN
  CALL RPT_FilterHotelBookings(AgencyCode, BranchCode, UserID, Flag, Status, Datetype, FromDate, ToDate, CityName,
       HotelName, Opt, FName, LName, TMID, SupplierConfNumber, LoginUserID, BookingType, PaymentType, NULL);
  CALL RPT_HotelBookingRows();
END //

-- CUG: as B2B_HotelBookingReportNew, and PromoApplied.
DROP PROCEDURE IF EXISTS CUG_HotelBookingReport //
CREATE PROCEDURE CUG_HotelBookingReport(AgencyCode VARCHAR(50), BranchCode VARCHAR(50), UserID VARCHAR(50),
    Flag INT, Status VARCHAR(50), Datetype INT, FromDate DATETIME, ToDate DATETIME, CityName VARCHAR(100),
    HotelName VARCHAR(300), Opt INT, FName VARCHAR(100), LName VARCHAR(100), TMID VARCHAR(50),
    SupplierConfNumber VARCHAR(100), LoginUserID VARCHAR(50), BookingType VARCHAR(50), PaymentType VARCHAR(50),
    PromoApplied VARCHAR(20))
BEGIN
  CALL RPT_FilterHotelBookings(AgencyCode, BranchCode, UserID, Flag, Status, Datetype, FromDate, ToDate, CityName,
       HotelName, Opt, FName, LName, TMID, SupplierConfNumber, LoginUserID, BookingType, PaymentType, PromoApplied);
  CALL RPT_HotelBookingRows();
END //

-- The hotels behind the bookings the same filters select: one row per hotel and currency.
DROP PROCEDURE IF EXISTS B2B_HotelBookingReportNew_Hotel //
CREATE PROCEDURE B2B_HotelBookingReportNew_Hotel(AgencyCode VARCHAR(50), BranchCode VARCHAR(50), UserID VARCHAR(50),
    Flag INT, Status VARCHAR(50), Datetype INT, FromDate DATETIME, ToDate DATETIME, CityName VARCHAR(100),
    HotelName VARCHAR(300), Opt INT, FName VARCHAR(100), LName VARCHAR(100), TMID VARCHAR(50),
    SupplierConfNumber VARCHAR(100), LoginUserID VARCHAR(50), BookingType VARCHAR(50), PaymentType VARCHAR(50))
BEGIN
  CALL RPT_FilterHotelBookings(AgencyCode, BranchCode, UserID, Flag, Status, Datetype, FromDate, ToDate, CityName,
       HotelName, Opt, FName, LName, TMID, SupplierConfNumber, LoginUserID, BookingType, PaymentType, NULL);
  SELECT b.HBK_HOTELCODE AS HotelCode, MAX(b.HBK_HOTELNAME) AS HotelName,
         MAX(COALESCE(NULLIF(b.HBK_HOTELCITY, ''), b.HBK_DESTINATION)) AS CityName,
         MAX(b.HBK_HOTELCOUNTRY) AS Country, COUNT(*) AS Bookings, SUM(IFNULL(b.HBK_NOOFROOMS, 0)) AS Rooms,
         b.HBK_BRANCHCURRENCY AS Currency, SUM(IFNULL(b.HBK_BOOKINGAMOUNT, 0)) AS TotalAmount
    FROM tmp_RptHotel t
    JOIN HTL_BookingDetails b ON b.HBK_BKINGSEQ = t.BRN
   GROUP BY b.HBK_HOTELCODE, b.HBK_BRANCHCURRENCY
   ORDER BY HotelName, Currency;
END //

-- CUG "find itinerary": the hotel bookings LoginUserID made in the agency (and branch, if given).
-- Flag 1 = coming stays (check-in today or later), 2 = past stays, otherwise all.
DROP PROCEDURE IF EXISTS CUG_HotelBookingReportUserWise //
CREATE PROCEDURE CUG_HotelBookingReportUserWise(AgencyCode VARCHAR(50), BranchCode VARCHAR(50), Flag INT,
    LoginUserID VARCHAR(50))
BEGIN
  DROP TEMPORARY TABLE IF EXISTS tmp_RptHotel;
  CREATE TEMPORARY TABLE tmp_RptHotel (BRN INT PRIMARY KEY);
  INSERT INTO tmp_RptHotel (BRN)
  SELECT b.HBK_BKINGSEQ
    FROM HTL_BookingDetails b
    JOIN AgencyMaster a ON a.AgencyID = b.HBK_AGENCYID
    LEFT JOIN BranchMaster br ON br.BranchID = b.HBK_BRANCHID
   WHERE a.AgencyCode = AgencyCode
     AND (RPT_IsAny(BranchCode) OR br.BranchCode = BranchCode)
     AND b.HBK_USERID = LoginUserID
     AND (IFNULL(Flag, 0) <> 1 OR b.HBK_CHECKIN >= CURDATE())
     AND (IFNULL(Flag, 0) <> 2 OR b.HBK_CHECKIN < CURDATE());
  CALL RPT_HotelBookingRows();
END //

-- Admin report: hotel bookings by booking date, agency/branch id, user and status.
DROP PROCEDURE IF EXISTS B2B_HotelBookingReport //
CREATE PROCEDURE B2B_HotelBookingReport(FromDate DATETIME, ToDate DATETIME, BranchID VARCHAR(50), UserID INT,
    AgencyID VARCHAR(50), Status VARCHAR(50))
BEGIN
  DROP TEMPORARY TABLE IF EXISTS tmp_RptHotel;
  CREATE TEMPORARY TABLE tmp_RptHotel (BRN INT PRIMARY KEY);
  INSERT INTO tmp_RptHotel (BRN)
  SELECT b.HBK_BKINGSEQ FROM HTL_BookingDetails b
   WHERE RPT_InDays(b.HBK_BOOKINGDATE, FromDate, ToDate)
     AND (RPT_IsAny(AgencyID) OR b.HBK_AGENCYID = AgencyID)
     AND (RPT_IsAny(BranchID) OR b.HBK_BRANCHID = BranchID)
     AND (IFNULL(UserID, 0) = 0 OR b.HBK_USERID = UserID)
     AND (RPT_IsAny(Status) OR b.HBK_STATUS = Status);
  CALL RPT_HotelBookingRows();
END //

-- Support report: one row per booked room, with the supplier's references, for the bookings the
-- admin filters and the supplier (HBK_SUPPLIER) select.
DROP PROCEDURE IF EXISTS B2B_HotelSupportBookingReport //
CREATE PROCEDURE B2B_HotelSupportBookingReport(FromDate DATETIME, ToDate DATETIME, BranchID VARCHAR(50), UserID INT,
    AgencyID VARCHAR(50), Status VARCHAR(50), HBK_SUPPLIER VARCHAR(100))
BEGIN
  SELECT b.HBK_BKINGSEQ AS BRN, b.HBK_TMID AS TMID, b.HBK_BOOKINGDATE AS BookingDate, b.HBK_CHECKIN AS CheckIn,
         b.HBK_CHECKOUT AS CheckOut, a.AgencyCode, a.AgencyName, br.BranchCode, br.BranchName, b.HBK_USERID AS UserID,
         b.HBK_HOTELNAME AS HotelName, b.HBK_SUPPLIER AS Supplier, b.HBK_STATUS AS Status,
         r.HRD_ROOMNO AS RoomNo, r.HRD_FIRSTNAME AS FirstName, r.HRD_LASTNAME AS LastName,
         r.HRD_BOOKINGID AS BookingID, r.HRD_CONFNUMBER AS ConfirmationNumber,
         r.HRD_CANCELLATIONNUMBER AS CancellationNumber, r.HRD_STATUS AS RoomStatus,
         r.HRD_SUPPLIERCURRENCY AS SupplierCurrency, r.HRD_SUPPLIERAMOUNT AS SupplierAmount
    FROM HTL_BookingDetails b
    LEFT JOIN HTL_RoomDetails r ON r.HRD_BKINGSEQ = b.HBK_BKINGSEQ
    LEFT JOIN AgencyMaster a ON a.AgencyID = b.HBK_AGENCYID
    LEFT JOIN BranchMaster br ON br.BranchID = b.HBK_BRANCHID
   WHERE RPT_InDays(b.HBK_BOOKINGDATE, FromDate, ToDate)
     AND (RPT_IsAny(AgencyID) OR b.HBK_AGENCYID = AgencyID)
     AND (RPT_IsAny(BranchID) OR b.HBK_BRANCHID = BranchID)
     AND (IFNULL(UserID, 0) = 0 OR b.HBK_USERID = UserID)
     AND (RPT_IsAny(Status) OR b.HBK_STATUS = Status)
     AND (RPT_IsAny(HBK_SUPPLIER) OR b.HBK_SUPPLIER = HBK_SUPPLIER)
   ORDER BY b.HBK_BKINGSEQ DESC, r.HRD_ROOMNO;
END //

-- Vendor report: per hotel booking of a supplier (VendorCode = HBK_SUPPLIER), what is owed to it.
-- Status: 0 = any, 1 = Confirmed, 2 = Hold, 3 = Cancelled, 4 = Pending.
DROP PROCEDURE IF EXISTS B2B_SupplierReportDetails //
CREATE PROCEDURE B2B_SupplierReportDetails(FromDate DATETIME, ToDate DATETIME, AgencyID VARCHAR(50),
    BranchID VARCHAR(50), UserID INT, VendorCode VARCHAR(100), Status INT)
BEGIN
  SELECT b.HBK_BKINGSEQ AS BRN, b.HBK_TMID AS TMID, b.HBK_BOOKINGDATE AS BookingDate, b.HBK_SUPPLIER AS VendorCode,
         a.AgencyCode, a.AgencyName, br.BranchName, b.HBK_HOTELNAME AS HotelName, b.HBK_STATUS AS Status,
         COUNT(r.HRD_RMDTLSEQ) AS Rooms, MAX(r.HRD_SUPPLIERCURRENCY) AS SupplierCurrency,
         SUM(IFNULL(r.HRD_SUPPLIERAMOUNT, 0)) AS SupplierAmount, SUM(IFNULL(r.HRD_COSTTOSUPPLIER, 0)) AS CostToSupplier,
         b.HBK_BRANCHCURRENCY AS Currency, b.HBK_BOOKINGAMOUNT AS BookingAmount
    FROM HTL_BookingDetails b
    LEFT JOIN HTL_RoomDetails r ON r.HRD_BKINGSEQ = b.HBK_BKINGSEQ
    LEFT JOIN AgencyMaster a ON a.AgencyID = b.HBK_AGENCYID
    LEFT JOIN BranchMaster br ON br.BranchID = b.HBK_BRANCHID
   WHERE RPT_InDays(b.HBK_BOOKINGDATE, FromDate, ToDate)
     AND (RPT_IsAny(AgencyID) OR b.HBK_AGENCYID = AgencyID)
     AND (RPT_IsAny(BranchID) OR b.HBK_BRANCHID = BranchID)
     AND (IFNULL(UserID, 0) = 0 OR b.HBK_USERID = UserID)
     AND (RPT_IsAny(VendorCode) OR b.HBK_SUPPLIER = VendorCode)
     AND (IFNULL(Status, 0) = 0 OR b.HBK_STATUS = ELT(Status, 'Confirmed', 'Hold', 'Cancelled', 'Pending'))
   GROUP BY b.HBK_BKINGSEQ
   ORDER BY b.HBK_SUPPLIER, b.HBK_BKINGSEQ DESC;
END //

-- The cities of the stored hotel bookings (the report's CityName values).
DROP PROCEDURE IF EXISTS B2B_GetHotelBookingCity //
CREATE PROCEDURE B2B_GetHotelBookingCity()
BEGIN
  SELECT DISTINCT COALESCE(NULLIF(b.HBK_HOTELCITY, ''), b.HBK_DESTINATION) AS CityName
    FROM HTL_BookingDetails b
   WHERE COALESCE(NULLIF(b.HBK_HOTELCITY, ''), b.HBK_DESTINATION) <> ''
   ORDER BY CityName;
END //

-- The transfer bookings the report filters select (Flag, Datetype, Opt come as text here).
DROP PROCEDURE IF EXISTS RPT_TransferBookingRows //
CREATE PROCEDURE RPT_TransferBookingRows(AgencyCode VARCHAR(50), BranchCode VARCHAR(50), UserID VARCHAR(50),
    Flag VARCHAR(10), Status VARCHAR(50), Datetype VARCHAR(10), FromDate DATETIME, ToDate DATETIME,
    Country VARCHAR(100), LoginUserID VARCHAR(50), Opt VARCHAR(10), FName VARCHAR(100), LName VARCHAR(100),
    TMID VARCHAR(50), SupplierConfNumber VARCHAR(100), PromoCodeApplied VARCHAR(20))
BEGIN
  DECLARE byRef TINYINT DEFAULT TRIM(IFNULL(Opt, '')) = '1';
  SELECT t.TBK_BKINGSEQ AS BRN, t.TBK_TMID AS TMID, t.TBK_BOOKINGDATE AS BookingDate, t.TBK_SERVICEDATE AS ServiceDate,
         t.TBK_AGENCYID AS AgencyID, a.AgencyCode, a.AgencyName, t.TBK_BRANCHID AS BranchID, br.BranchCode, br.BranchName,
         t.TBK_USERID AS UserID, t.TBK_FIRSTNAME AS FirstName, t.TBK_LASTNAME AS LastName,
         t.TBK_COUNTRY AS Country, t.TBK_CITY AS City, t.TBK_PICKUP AS PickUp, t.TBK_DROPOFF AS DropOff,
         t.TBK_TRANSFERTYPE AS TransferType, t.TBK_VEHICLE AS Vehicle, t.TBK_ADULTS AS Adults, t.TBK_CHILDREN AS Children,
         t.TBK_SUPPLIER AS Supplier, t.TBK_CONFNUMBER AS SupplierConfNumber, t.TBK_CURRENCY AS Currency,
         t.TBK_AMOUNT AS Amount, t.TBK_STATUS AS Status, t.TBK_BKINGMODE AS PaymentType, t.TBK_PROMOCODE AS PromoCode
    FROM TRF_BookingDetails t
    LEFT JOIN AgencyMaster a ON a.AgencyID = t.TBK_AGENCYID
    LEFT JOIN BranchMaster br ON br.BranchID = t.TBK_BRANCHID
   WHERE (LOWER(TRIM(IFNULL(Flag, ''))) IN ('1', 'true') OR a.AgencyCode = AgencyCode)
     AND (TRIM(IFNULL(Flag, '')) <> '2' OR t.TBK_USERID = LoginUserID)
     AND (RPT_IsAny(AgencyCode) OR a.AgencyCode = AgencyCode)
     AND (RPT_IsAny(BranchCode) OR br.BranchCode = BranchCode)
     AND (RPT_IsAny(UserID) OR t.TBK_USERID = UserID)
     AND (byRef OR RPT_IsAny(Status) OR t.TBK_STATUS = Status)
     AND (byRef OR RPT_InDays(IF(TRIM(IFNULL(Datetype, '')) = '2', t.TBK_SERVICEDATE, t.TBK_BOOKINGDATE), FromDate, ToDate))
     AND (RPT_IsAny(Country) OR t.TBK_COUNTRY = Country)
     AND (RPT_IsAny(FName) OR t.TBK_FIRSTNAME = FName)
     AND (RPT_IsAny(LName) OR t.TBK_LASTNAME = LName)
     AND (RPT_IsAny(TMID) OR t.TBK_TMID = TMID)
     AND (RPT_IsAny(SupplierConfNumber) OR t.TBK_CONFNUMBER = SupplierConfNumber)
     AND RPT_PromoMatch(PromoCodeApplied, t.TBK_PROMOCODE)
   ORDER BY t.TBK_BKINGSEQ DESC;
END //

DROP PROCEDURE IF EXISTS TRF_GetTransferReport //
CREATE PROCEDURE TRF_GetTransferReport(AgencyCode VARCHAR(50), BranchCode VARCHAR(50), UserID VARCHAR(50),
    Flag VARCHAR(10), Status VARCHAR(50), Datetype VARCHAR(10), FromDate DATETIME, ToDate DATETIME,
    Country VARCHAR(100), LoginUserID VARCHAR(50), Opt VARCHAR(10), FName VARCHAR(100), LName VARCHAR(100),
    TMID VARCHAR(50), SupplierConfNumber VARCHAR(100))
BEGIN
  CALL RPT_TransferBookingRows(AgencyCode, BranchCode, UserID, Flag, Status, Datetype, FromDate, ToDate, Country,
       LoginUserID, Opt, FName, LName, TMID, SupplierConfNumber, NULL);
END //

DROP PROCEDURE IF EXISTS CUG_TRF_GetTransferReport //
CREATE PROCEDURE CUG_TRF_GetTransferReport(AgencyCode VARCHAR(50), BranchCode VARCHAR(50), UserID VARCHAR(50),
    Flag VARCHAR(10), Status VARCHAR(50), Datetype VARCHAR(10), FromDate DATETIME, ToDate DATETIME,
    Country VARCHAR(100), LoginUserID VARCHAR(50), Opt VARCHAR(10), FName VARCHAR(100), LName VARCHAR(100),
    TMID VARCHAR(50), SupplierConfNumber VARCHAR(100), PromoCodeApplied VARCHAR(20))
BEGIN
  CALL RPT_TransferBookingRows(AgencyCode, BranchCode, UserID, Flag, Status, Datetype, FromDate, ToDate, Country,
       LoginUserID, Opt, FName, LName, TMID, SupplierConfNumber, PromoCodeApplied);
END //

-- CUG "find itinerary": the transfers LoginUserID booked in the agency (and branch, if given).
DROP PROCEDURE IF EXISTS CUG_TRF_GetTransferReportUserWise //
CREATE PROCEDURE CUG_TRF_GetTransferReportUserWise(AgencyCode VARCHAR(50), BranchCode VARCHAR(50),
    LoginUserID VARCHAR(50))
BEGIN
  CALL RPT_TransferBookingRows(AgencyCode, BranchCode, NULL, '2', NULL, NULL, NULL, NULL, NULL,
       LoginUserID, NULL, NULL, NULL, NULL, NULL, NULL);
END //

-- Flight dashboard. Ids "0" = any; IsMeldavoUser 1/true = back-office user (every agency),
-- otherwise only AgencyId's bookings.
DROP PROCEDURE IF EXISTS B2B_GetFLTReport //
CREATE PROCEDURE B2B_GetFLTReport(AgencyId VARCHAR(50), Status VARCHAR(50), BranchID VARCHAR(50),
    UserId VARCHAR(50), IsMeldavoUser VARCHAR(10))
BEGIN
  SELECT f.FBK_BKINGSEQ AS BRN, f.FBK_TMID AS TMID, f.FBK_PNR AS PNR, f.FBK_BOOKINGDATE AS BookingDate,
         f.FBK_DEPARTUREDATE AS DepartureDate, f.FBK_AGENCYID AS AgencyID, a.AgencyCode, a.AgencyName,
         f.FBK_BRANCHID AS BranchID, br.BranchName, f.FBK_USERID AS UserID, f.FBK_PAXNAME AS PassengerName,
         f.FBK_AIRLINE AS Airline, f.FBK_ORIGIN AS Origin, f.FBK_DESTINATION AS Destination,
         f.FBK_SUPPLIER AS Supplier, f.FBK_CURRENCY AS Currency, f.FBK_AMOUNT AS Amount, f.FBK_STATUS AS Status
    FROM FLT_BookingDetails f
    LEFT JOIN AgencyMaster a ON a.AgencyID = f.FBK_AGENCYID
    LEFT JOIN BranchMaster br ON br.BranchID = f.FBK_BRANCHID
   WHERE (LOWER(TRIM(IFNULL(IsMeldavoUser, ''))) IN ('1', 'true') OR f.FBK_AGENCYID = AgencyId)
     AND (RPT_IsAny(AgencyId) OR f.FBK_AGENCYID = AgencyId)
     AND (RPT_IsAny(BranchID) OR f.FBK_BRANCHID = BranchID)
     AND (RPT_IsAny(UserId) OR f.FBK_USERID = UserId)
     AND (RPT_IsAny(Status) OR f.FBK_STATUS = Status)
   ORDER BY f.FBK_BKINGSEQ DESC;
END //

-- The last seven days (today included), one row a day: hotel, flight and transfer bookings made and
-- their amounts, within the same scope rules as the flight dashboard (UserId 0 = any user).
DROP PROCEDURE IF EXISTS B2B_WeeklyDetails //
CREATE PROCEDURE B2B_WeeklyDetails(AgencyId VARCHAR(50), IsMeldavoUser TINYINT, UserId INT, BranchID VARCHAR(50))
BEGIN
  SELECT d.Day AS BookingDay, DAYNAME(d.Day) AS DayName,
         (SELECT COUNT(*) FROM HTL_BookingDetails b WHERE DATE(b.HBK_BOOKINGDATE) = d.Day
             AND (IsMeldavoUser OR b.HBK_AGENCYID = AgencyId) AND (RPT_IsAny(AgencyId) OR b.HBK_AGENCYID = AgencyId)
             AND (RPT_IsAny(BranchID) OR b.HBK_BRANCHID = BranchID) AND (IFNULL(UserId, 0) = 0 OR b.HBK_USERID = UserId)) AS HotelBookings,
         (SELECT IFNULL(SUM(b.HBK_BOOKINGAMOUNT), 0) FROM HTL_BookingDetails b WHERE DATE(b.HBK_BOOKINGDATE) = d.Day
             AND (IsMeldavoUser OR b.HBK_AGENCYID = AgencyId) AND (RPT_IsAny(AgencyId) OR b.HBK_AGENCYID = AgencyId)
             AND (RPT_IsAny(BranchID) OR b.HBK_BRANCHID = BranchID) AND (IFNULL(UserId, 0) = 0 OR b.HBK_USERID = UserId)) AS HotelAmount,
         (SELECT COUNT(*) FROM FLT_BookingDetails f WHERE DATE(f.FBK_BOOKINGDATE) = d.Day
             AND (IsMeldavoUser OR f.FBK_AGENCYID = AgencyId) AND (RPT_IsAny(AgencyId) OR f.FBK_AGENCYID = AgencyId)
             AND (RPT_IsAny(BranchID) OR f.FBK_BRANCHID = BranchID) AND (IFNULL(UserId, 0) = 0 OR f.FBK_USERID = UserId)) AS FlightBookings,
         (SELECT IFNULL(SUM(f.FBK_AMOUNT), 0) FROM FLT_BookingDetails f WHERE DATE(f.FBK_BOOKINGDATE) = d.Day
             AND (IsMeldavoUser OR f.FBK_AGENCYID = AgencyId) AND (RPT_IsAny(AgencyId) OR f.FBK_AGENCYID = AgencyId)
             AND (RPT_IsAny(BranchID) OR f.FBK_BRANCHID = BranchID) AND (IFNULL(UserId, 0) = 0 OR f.FBK_USERID = UserId)) AS FlightAmount,
         (SELECT COUNT(*) FROM TRF_BookingDetails t WHERE DATE(t.TBK_BOOKINGDATE) = d.Day
             AND (IsMeldavoUser OR t.TBK_AGENCYID = AgencyId) AND (RPT_IsAny(AgencyId) OR t.TBK_AGENCYID = AgencyId)
             AND (RPT_IsAny(BranchID) OR t.TBK_BRANCHID = BranchID) AND (IFNULL(UserId, 0) = 0 OR t.TBK_USERID = UserId)) AS TransferBookings,
         (SELECT IFNULL(SUM(t.TBK_AMOUNT), 0) FROM TRF_BookingDetails t WHERE DATE(t.TBK_BOOKINGDATE) = d.Day
             AND (IsMeldavoUser OR t.TBK_AGENCYID = AgencyId) AND (RPT_IsAny(AgencyId) OR t.TBK_AGENCYID = AgencyId)
             AND (RPT_IsAny(BranchID) OR t.TBK_BRANCHID = BranchID) AND (IFNULL(UserId, 0) = 0 OR t.TBK_USERID = UserId)) AS TransferAmount
    FROM (SELECT CURDATE() - INTERVAL n.n DAY AS Day
            FROM (SELECT 0 AS n UNION ALL SELECT 1 UNION ALL SELECT 2 UNION ALL SELECT 3
                  UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6) n) d
   ORDER BY d.Day;
END //

-- The product a Source or ledger service names: HTL (Hotel), FLT (Flight, Air), TRF (Transfer), else ''.
DROP FUNCTION IF EXISTS RPT_Product //
CREATE FUNCTION RPT_Product(p VARCHAR(50)) RETURNS VARCHAR(3) DETERMINISTIC
  RETURN CASE WHEN UPPER(TRIM(IFNULL(p, ''))) IN ('HTL', 'HOTEL') THEN 'HTL'
              WHEN UPPER(TRIM(IFNULL(p, ''))) IN ('FLT', 'FLIGHT', 'AIR') THEN 'FLT'
              WHEN UPPER(TRIM(IFNULL(p, ''))) IN ('TRF', 'TRANSFER') THEN 'TRF'
              ELSE '' END //

-- Accounts report: the bookings of one product (Source; any other value = all three) made by
-- AgencyCode (any = every agency) within the booking dates, each with its latest payment on the
-- agency's ledger (AgencyTransactionDetails, 08_balance.sql), if any.
DROP PROCEDURE IF EXISTS B2B_GetAccountsReport //
CREATE PROCEDURE B2B_GetAccountsReport(Source VARCHAR(20), AgencyCode VARCHAR(50), FromDate DATETIME, ToDate DATETIME)
BEGIN
  DECLARE src VARCHAR(3) DEFAULT RPT_Product(Source);
  SELECT x.Source, x.BRN, x.TMID, x.BookingDate, a.AgencyCode, a.AgencyName, br.BranchCode, br.BranchName,
         x.UserID, x.Currency, x.Amount, x.Status, x.PaymentType,
         l.ATD_CURRENCY AS PaymentCurrency, l.ATD_AMOUNT AS PaymentAmount,
         l.ATD_HOLDCOMMITSTATUS AS HoldCommitStatus, l.ATD_STATUS AS PaymentStatus, l.ATD_INVOICESTATUS AS Invoiced
    FROM (SELECT 'HTL' AS Source, b.HBK_BKINGSEQ AS BRN, b.HBK_TMID AS TMID, b.HBK_BOOKINGDATE AS BookingDate,
                 b.HBK_AGENCYID AS AgencyID, b.HBK_BRANCHID AS BranchID, b.HBK_USERID AS UserID,
                 b.HBK_BRANCHCURRENCY AS Currency, b.HBK_BOOKINGAMOUNT AS Amount, b.HBK_STATUS AS Status,
                 b.HBK_BKINGMODE AS PaymentType
            FROM HTL_BookingDetails b WHERE src IN ('', 'HTL')
          UNION ALL
          SELECT 'FLT', f.FBK_BKINGSEQ, f.FBK_TMID, f.FBK_BOOKINGDATE, f.FBK_AGENCYID, f.FBK_BRANCHID, f.FBK_USERID,
                 f.FBK_CURRENCY, f.FBK_AMOUNT, f.FBK_STATUS, NULL
            FROM FLT_BookingDetails f WHERE src IN ('', 'FLT')
          UNION ALL
          SELECT 'TRF', t.TBK_BKINGSEQ, t.TBK_TMID, t.TBK_BOOKINGDATE, t.TBK_AGENCYID, t.TBK_BRANCHID, t.TBK_USERID,
                 t.TBK_CURRENCY, t.TBK_AMOUNT, t.TBK_STATUS, t.TBK_BKINGMODE
            FROM TRF_BookingDetails t WHERE src IN ('', 'TRF')) x
    LEFT JOIN AgencyMaster a ON a.AgencyID = x.AgencyID
    LEFT JOIN BranchMaster br ON br.BranchID = x.BranchID
    LEFT JOIN AgencyTransactionDetails l ON l.ATD_TXNID =
         (SELECT MAX(t.ATD_TXNID) FROM AgencyTransactionDetails t
           WHERE t.ATD_BRN = CAST(x.BRN AS CHAR) AND RPT_Product(t.ATD_SERVICE) = x.Source)
   WHERE RPT_InDays(x.BookingDate, FromDate, ToDate)
     AND (RPT_IsAny(AgencyCode) OR a.AgencyCode = AgencyCode)
   ORDER BY x.BookingDate, x.Source, x.BRN;
END //

DELIMITER ;
