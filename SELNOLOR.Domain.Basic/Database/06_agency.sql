-- 06_agency.sql: agencies, branches, their basic settings, markups and contracts.
-- Owns AgencyMaster and BranchMaster (other areas read them; later files may ALTER-add columns).
-- Ids: AgencyMaster.AgencyID and BranchMaster.BranchID are INT AUTO_INCREMENT; AgencyCode / BranchCode
-- are the text codes other services use (eBoss, markups, balances), made on insert ('AG' / 'BR' + 5 digits).
-- Inside a procedure a parameter hides a column of the same name, so columns are qualified by table or alias.
-- The C# reads BranchMaster and AGENCYMASTER / BRANCHMASTER in given SQL (lower_case_table_names=1).

CREATE TABLE IF NOT EXISTS AgencyMaster (
  AgencyID             INT AUTO_INCREMENT PRIMARY KEY,
  AgencyCode           VARCHAR(20),
  AgencyName           VARCHAR(200) NOT NULL,
  AgencyLogo           VARCHAR(500),
  ContactName          VARCHAR(200),
  Address1             VARCHAR(500),
  Address2             VARCHAR(500),
  State                VARCHAR(100),
  City                 VARCHAR(100),
  Country              VARCHAR(100),
  Zipcode              VARCHAR(20),
  PrimaryEmailID       VARCHAR(200),
  SecondaryEmailID     VARCHAR(200),
  PhoneNo1             VARCHAR(50),
  PhoneNo2             VARCHAR(50),
  MobileNo             VARCHAR(50),
  FaxNo                VARCHAR(50),
  FlagLogo             VARCHAR(500),
  EmailSignature       TEXT,
  Website              VARCHAR(300),
  PAN_Number           VARCHAR(50),
  ServiceTax_RegNo     VARCHAR(50),
  AgencyCurrency       VARCHAR(10),
  PccSlabID            VARCHAR(20),
  Status               VARCHAR(20),
  SalesManagerID       VARCHAR(20),
  AgencyAdminID        INT NULL,              -- the admin user made with the agency (users table, 07_users.sql)
  AccountBookID        VARCHAR(20),
  PGOption             VARCHAR(50),
  EnabledSupplierList  VARCHAR(1000),
  AgencyType           VARCHAR(20) DEFAULT 'B2B',
  IsCMTUser            TINYINT DEFAULT 0,
  ImportpnrStatus      TINYINT DEFAULT 0,
  -- basic settings (UpdateAgencyBasicSettings)
  DisplayLogoOnVoucher VARCHAR(10) DEFAULT 'false',
  DisplayLogoOnETicket VARCHAR(10) DEFAULT 'false',
  SearchResultRate     VARCHAR(20),
  HotelPriceDisplay    VARCHAR(20),
  RequestTimeFlag      TINYINT DEFAULT 0,
  IsEnableUserMarkup   TINYINT DEFAULT 0,
  IsShowUserMarkup     TINYINT DEFAULT 0,
  -- low balance alert (written by 08_balance's B2B_UpdateLowBalance)
  LowBalanceAmount     DECIMAL(18,2) DEFAULT 0,
  LowBalanceAlertTo    VARCHAR(500),
  CreatedBy            VARCHAR(50),
  CreatedDate          DATETIME DEFAULT CURRENT_TIMESTAMP,
  ModifiedBy           VARCHAR(50),
  ModifiedDate         DATETIME NULL,
  UNIQUE KEY UX_AgencyMaster_Code (AgencyCode)
);

CREATE TABLE IF NOT EXISTS BranchMaster (
  BranchID             INT AUTO_INCREMENT PRIMARY KEY,
  BranchCode           VARCHAR(30),
  AgencyID             INT NOT NULL,
  AgencyAdminID        VARCHAR(20),
  BranchName           VARCHAR(200) NOT NULL,
  ContactName          VARCHAR(200),
  Address1             VARCHAR(500),
  Address2             VARCHAR(500),
  City                 VARCHAR(100),
  State                VARCHAR(100),
  Country              VARCHAR(100),
  Zipcode              VARCHAR(20),
  PrimaryEmailID       VARCHAR(200),
  SecondaryEmailID     VARCHAR(200),
  PhoneNo1             VARCHAR(50),
  PhoneNo2             VARCHAR(50),
  MobileNo             VARCHAR(50),
  FaxNo                VARCHAR(50),
  BranchCurrency       VARCHAR(10),
  Status               VARCHAR(20),
  BalanceType          TINYINT DEFAULT 0,     -- "global account usage": 1 = the branch uses the agency's balance
  BalanceCheck         VARCHAR(10),
  BranchLogo           VARCHAR(500),
  EmailSignature       TEXT,
  Website              VARCHAR(300),
  PAN_Number           VARCHAR(50),
  ServiceTaxRegNo      VARCHAR(50),
  -- basic settings (the given SQL of UpdateBasicSettingsForBranch); NULL = as the agency
  DisplayLogoOnVoucher VARCHAR(10) NULL,
  DisplayLogoOnETicket VARCHAR(10) NULL,
  SearchResultRate     VARCHAR(20),
  HotelPriceDisplay    VARCHAR(20),
  -- branch markup (UpdateMarkupDetailsForBranch)
  BranchMarkUpPercentage DECIMAL(18,2) DEFAULT 0,
  BranchMarkUpValue      DECIMAL(18,2) DEFAULT 0,
  -- low balance alert (written by 08_balance's B2B_UpdateLowBalance); NULL = as the agency
  LowBalanceAmount     DECIMAL(18,2) NULL,
  LowBalanceAlertTo    VARCHAR(500),
  CreatedBy            VARCHAR(50),
  CreatedDate          DATETIME DEFAULT CURRENT_TIMESTAMP,
  ModifiedBy           VARCHAR(50),
  ModifiedDate         DATETIME NULL,
  UNIQUE KEY UX_BranchMaster_Code (BranchCode),
  KEY IX_BranchMaster_Agency (AgencyID)
);

-- Markups an agency puts on a service (and, for air, an airline): B2B_InsertMarkupDetails / B2B_UpdateMarkupDetails.
CREATE TABLE IF NOT EXISTS AgencyMarkupDetails (
  MarkupID       INT AUTO_INCREMENT PRIMARY KEY,
  AgencyCode     VARCHAR(20) NOT NULL,
  ServiceType    VARCHAR(50) NOT NULL,
  AirlineCode    VARCHAR(20) NOT NULL DEFAULT '',
  AirlineName    VARCHAR(200),
  MarkUpType     VARCHAR(20),
  MarkupAmount   DECIMAL(18,2) DEFAULT 0,
  CreatedBy      VARCHAR(50),
  CreatedDate    DATETIME DEFAULT CURRENT_TIMESTAMP,
  ModifiedBy     VARCHAR(50),
  ModifiedDate   DATETIME NULL,
  UNIQUE KEY UX_AgencyMarkup (AgencyCode, ServiceType, AirlineCode)
);

-- An agency's contract and cheque values, one row an agency: B2B_InsertContractDetails.
CREATE TABLE IF NOT EXISTS AgencyContractDetails (
  AgencyCode       VARCHAR(20) NOT NULL PRIMARY KEY,
  ContractValue    VARCHAR(100),
  ChequeValue      VARCHAR(100),
  OldContractValue VARCHAR(100),
  OldChequeValue   VARCHAR(100),
  Type             VARCHAR(50),
  CreatedBy        VARCHAR(50),
  CreatedDate      DATETIME DEFAULT CURRENT_TIMESTAMP,
  ModifiedDate     DATETIME NULL
);

DELIMITER //

-- ===================================================================== agencies

-- InsertAgencyDetails: the agency, its code, and its admin user (UserMaster, RoleType 1 = Agency Admin, when an
-- e-mail is given); the new AgencyID comes back in @id.
-- No country given: nothing is stored and @id stays NULL (the caller's "Country unavailability" reply).
-- An admin e-mail some user already has is refused with an error before anything is stored.
DROP PROCEDURE IF EXISTS B2B_InsertAgencyMaster //
CREATE PROCEDURE B2B_InsertAgencyMaster(
  IN AgencyName VARCHAR(200), IN AgencyLogo VARCHAR(500), IN ContactName VARCHAR(200),
  IN Address1 VARCHAR(500), IN Address2 VARCHAR(500), IN State VARCHAR(100), IN City VARCHAR(100),
  IN Country VARCHAR(100), IN Zipcode VARCHAR(20), IN PrimaryEmailID VARCHAR(200), IN SecondaryEmailID VARCHAR(200),
  IN PhoneNo1 VARCHAR(50), IN PhoneNo2 VARCHAR(50), IN MobileNo VARCHAR(50), IN FaxNo VARCHAR(50),
  IN FlagLogo VARCHAR(500), IN EmailSignature TEXT, IN Website VARCHAR(300), IN PAN_Number VARCHAR(50),
  IN ServiceTax_RegNo VARCHAR(50), IN AgencyCurrency VARCHAR(10), IN PccSlabId VARCHAR(20), IN Status VARCHAR(20),
  IN CreatedBy VARCHAR(50), IN SalesManagerID VARCHAR(20),
  IN A_FirstName VARCHAR(100), IN A_LastName VARCHAR(100), IN A_Phone VARCHAR(50), IN A_Mobile VARCHAR(50),
  IN A_EmailID VARCHAR(200), IN A_Password VARCHAR(200), IN A_Status VARCHAR(20), IN A_ISTripMakerUser VARCHAR(10),
  OUT id VARCHAR(10),
  IN AccountBookID VARCHAR(20), IN PGOption VARCHAR(50), IN SupplierList VARCHAR(1000))
COMMENT 'SET NOCOUNT ON'
BEGIN
  DECLARE newID INT;
  SET id = NULL;
  IF EXISTS (SELECT 1 FROM UserMaster u WHERE u.EMailID = TRIM(A_EmailID)) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Admin e-mail ID already exists';
  END IF;
  IF TRIM(IFNULL(Country, '')) <> '' THEN
    INSERT INTO AgencyMaster (AgencyName, AgencyLogo, ContactName, Address1, Address2, State, City, Country, Zipcode,
        PrimaryEmailID, SecondaryEmailID, PhoneNo1, PhoneNo2, MobileNo, FaxNo, FlagLogo, EmailSignature, Website,
        PAN_Number, ServiceTax_RegNo, AgencyCurrency, PccSlabID, Status, SalesManagerID, AccountBookID, PGOption,
        EnabledSupplierList, CreatedBy, CreatedDate)
    VALUES (AgencyName, AgencyLogo, ContactName, Address1, Address2, State, City, Country, Zipcode,
        PrimaryEmailID, SecondaryEmailID, PhoneNo1, PhoneNo2, MobileNo, FaxNo, FlagLogo, EmailSignature, Website,
        PAN_Number, ServiceTax_RegNo, AgencyCurrency, PccSlabId, Status, SalesManagerID, AccountBookID, PGOption,
        SupplierList, CreatedBy, NOW());
    SET newID = LAST_INSERT_ID();
    UPDATE AgencyMaster SET AgencyCode = CONCAT('AG', LPAD(newID, 5, '0')) WHERE AgencyMaster.AgencyID = newID;
    IF TRIM(IFNULL(A_EmailID, '')) <> '' THEN
      INSERT INTO UserMaster (UserType, FirstName, LastName, PhoneNo, MobileNo, EMailID, Password, RoleType,
          AgencyID, Status, IsTripmakerUser, CreatedBy, CreatedDate)
      VALUES ('B2B', A_FirstName, A_LastName, A_Phone, A_Mobile, TRIM(A_EmailID), IFNULL(A_Password, ''), 1,
          newID, IFNULL(NULLIF(TRIM(A_Status), ''), '1'), IF(LOWER(TRIM(A_ISTripMakerUser)) IN ('1', 'true'), 1, 0),
          CreatedBy, NOW());
      UPDATE AgencyMaster SET AgencyAdminID = LAST_INSERT_ID() WHERE AgencyMaster.AgencyID = newID;
    END IF;
    SET id = CAST(newID AS CHAR);
  END IF;
END //

-- UpdateAgencyDetails
DROP PROCEDURE IF EXISTS B2B_UpdateAgencyMaster //
CREATE PROCEDURE B2B_UpdateAgencyMaster(
  IN AgencyID VARCHAR(20), IN AgencyName VARCHAR(200), IN ContactName VARCHAR(200),
  IN Address1 VARCHAR(500), IN Address2 VARCHAR(500), IN State VARCHAR(100), IN City VARCHAR(100),
  IN Country VARCHAR(100), IN Zipcode VARCHAR(20), IN PrimaryEmailID VARCHAR(200), IN SecondaryEmailID VARCHAR(200),
  IN PhoneNo1 VARCHAR(50), IN PhoneNo2 VARCHAR(50), IN MobileNo VARCHAR(50), IN FaxNo VARCHAR(50),
  IN AgencyLogo VARCHAR(500), IN PccSlabId VARCHAR(20), IN FlagLogo VARCHAR(500), IN Status VARCHAR(20),
  IN AgencyCurrency VARCHAR(10), IN Website VARCHAR(300), IN EmailSignature TEXT, IN PAN_Number VARCHAR(50),
  IN ServiceTax_RegNo VARCHAR(50), IN SalesManagerID VARCHAR(20), IN Modifiedby VARCHAR(50),
  IN AccountBookID VARCHAR(20), IN PGOption VARCHAR(50), IN EnabledSupplierList VARCHAR(1000))
COMMENT 'SET NOCOUNT ON'
BEGIN
  UPDATE AgencyMaster a
     SET a.AgencyName = AgencyName, a.ContactName = ContactName, a.Address1 = Address1, a.Address2 = Address2,
         a.State = State, a.City = City, a.Country = Country, a.Zipcode = Zipcode,
         a.PrimaryEmailID = PrimaryEmailID, a.SecondaryEmailID = SecondaryEmailID, a.PhoneNo1 = PhoneNo1,
         a.PhoneNo2 = PhoneNo2, a.MobileNo = MobileNo, a.FaxNo = FaxNo, a.AgencyLogo = AgencyLogo,
         a.PccSlabID = PccSlabId, a.FlagLogo = FlagLogo, a.Status = Status, a.AgencyCurrency = AgencyCurrency,
         a.Website = Website, a.EmailSignature = EmailSignature, a.PAN_Number = PAN_Number,
         a.ServiceTax_RegNo = ServiceTax_RegNo, a.SalesManagerID = SalesManagerID, a.AccountBookID = AccountBookID,
         a.PGOption = PGOption, a.EnabledSupplierList = EnabledSupplierList,
         a.ModifiedBy = Modifiedby, a.ModifiedDate = NOW()
   WHERE a.AgencyID = AgencyID;
END //

-- GetAgencyDetails: one agency (AgencyID given) or all, with its settings and contract.
-- Without an AgencyID, a UserID of agency staff gives that user's agency; operator staff see all.
DROP PROCEDURE IF EXISTS B2B_GetAgencyMaster //
CREATE PROCEDURE B2B_GetAgencyMaster(IN AgencyID VARCHAR(20), IN UserID VARCHAR(20), IN Opt VARCHAR(20))
BEGIN
  DECLARE vAgency INT DEFAULT NULL;
  IF IFNULL(AgencyID, '') NOT IN ('', '0') THEN
    SET vAgency = AgencyID;
  ELSEIF IFNULL(UserID, '') NOT IN ('', '0') THEN
    SET vAgency = (SELECT u.AgencyID FROM UserMaster u WHERE u.UserID = UserID);
  END IF;
  SELECT a.*, a.Status AS AgencyStatus, c.ContractValue, c.ChequeValue
    FROM AgencyMaster a LEFT JOIN AgencyContractDetails c ON c.AgencyCode = a.AgencyCode
   WHERE vAgency IS NULL OR a.AgencyID = vAgency
   ORDER BY a.AgencyName;
END //

-- GetAgencyAdminDetails: agency admins (RoleType 1) by AgencyAdminID (their UserID) and/or AgencyID.
DROP PROCEDURE IF EXISTS B2B_GetAdminMaster //
CREATE PROCEDURE B2B_GetAdminMaster(IN AgencyAdminID VARCHAR(20), IN UserID VARCHAR(20), IN Opt VARCHAR(20),
                                    IN AgencyID VARCHAR(20))
BEGIN
  SELECT u.UserID, u.UserID AS AdminID, a.AgencyID, a.AgencyCode, a.AgencyName, u.EMailID, u.Password,
         u.FirstName, u.LastName, u.PhoneNo, u.MobileNo, a.Address1 AS Address, a.City, a.State, a.Country,
         a.Zipcode, u.Status, a.AgencyCurrency, u.IsTripmakerUser
    FROM UserMaster u JOIN AgencyMaster a ON a.AgencyID = u.AgencyID
   WHERE u.RoleType = 1
     AND (IFNULL(AgencyAdminID, '') IN ('', '0') OR u.UserID = AgencyAdminID)
     AND (IFNULL(AgencyID, '') IN ('', '0') OR u.AgencyID = AgencyID)
   ORDER BY a.AgencyName, u.UserID;
END //

-- GetAgency: the agencies a user works for: agency staff their own, a sales manager those assigned to
-- them, other operator staff all. An unknown user gets none.
DROP PROCEDURE IF EXISTS B2B_GetAgency //
CREATE PROCEDURE B2B_GetAgency(IN UserID INT)
BEGIN
  SELECT a.AgencyID, a.AgencyCode, a.AgencyName, a.AgencyCurrency, a.Status
    FROM AgencyMaster a JOIN UserMaster u ON u.UserID = UserID
   WHERE (u.AgencyID IS NOT NULL AND a.AgencyID = u.AgencyID)
      OR (u.AgencyID IS NULL AND u.RoleType = 6 AND a.SalesManagerID = CAST(u.UserID AS CHAR))
      OR (u.AgencyID IS NULL AND IFNULL(u.RoleType, 0) <> 6)
   ORDER BY a.AgencyName;
END //

-- GetAgencyandBranchDetails: table 0 the agency (as B2B_GetAgencyMaster), table 1 its branches,
-- table 2 its markups.
DROP PROCEDURE IF EXISTS GetAgencyandBranchDetails //
CREATE PROCEDURE GetAgencyandBranchDetails(IN AgencyID VARCHAR(20))
BEGIN
  SELECT a.*, a.Status AS AgencyStatus, c.ContractValue, c.ChequeValue
    FROM AgencyMaster a LEFT JOIN AgencyContractDetails c ON c.AgencyCode = a.AgencyCode
   WHERE a.AgencyID = AgencyID;
  SELECT b.* FROM BranchMaster b WHERE b.AgencyID = AgencyID ORDER BY b.BranchID;
  SELECT m.MarkupID, m.AgencyCode, m.ServiceType, m.AirlineCode, m.AirlineName, m.MarkUpType, m.MarkupAmount
    FROM AgencyMarkupDetails m JOIN AgencyMaster a ON a.AgencyCode = m.AgencyCode
   WHERE a.AgencyID = AgencyID ORDER BY m.ServiceType, m.AirlineCode;
END //

-- AgencyNameDuplicateCheck: column 0 is the number of agencies of that name ("0" = free).
DROP PROCEDURE IF EXISTS B2B_AgencyNameDuplicateCheck //
CREATE PROCEDURE B2B_AgencyNameDuplicateCheck(IN AgencyName VARCHAR(200))
BEGIN
  SELECT COUNT(*) AS NameCount FROM AgencyMaster a WHERE a.AgencyName = TRIM(AgencyName);
END //

-- UpdateAgencyBasicSettings: its caller hands the row count to the client (1 = changed, 0 = no such agency).
DROP PROCEDURE IF EXISTS B2B_UpdateAgencyBasicSettings //
CREATE PROCEDURE B2B_UpdateAgencyBasicSettings(
  IN DisplayLogoOnVoucher VARCHAR(10), IN DisplayLogoOnETicket VARCHAR(10), IN SearchResultRate VARCHAR(20),
  IN HotelPriceDisplay VARCHAR(20), IN AgencyCode VARCHAR(20), IN RequestTimeFlag INT,
  IN IsEnableUserMarkup INT, IN IsShowUserMarkup INT)
BEGIN
  UPDATE AgencyMaster a
     SET a.DisplayLogoOnVoucher = DisplayLogoOnVoucher, a.DisplayLogoOnETicket = DisplayLogoOnETicket,
         a.SearchResultRate = SearchResultRate, a.HotelPriceDisplay = HotelPriceDisplay,
         a.RequestTimeFlag = RequestTimeFlag, a.IsEnableUserMarkup = IsEnableUserMarkup,
         a.IsShowUserMarkup = IsShowUserMarkup, a.ModifiedDate = NOW()
   WHERE a.AgencyCode = AgencyCode;
END //

-- ===================================================================== branches

-- InsertBranch: the branch of an existing agency and its code; the new BranchID comes back in @id.
-- An unknown agency is refused with an error (the caller replies with its message).
DROP PROCEDURE IF EXISTS B2B_InsertBranchMaster //
CREATE PROCEDURE B2B_InsertBranchMaster(
  IN AgencyID VARCHAR(20), IN AgencyAdminID VARCHAR(20), IN BranchName VARCHAR(200), IN ContactName VARCHAR(200),
  IN Address1 VARCHAR(500), IN Address2 VARCHAR(500), IN City VARCHAR(100), IN State VARCHAR(100),
  IN Country VARCHAR(100), IN Zipcode VARCHAR(20), IN PrimaryEmailID VARCHAR(200), IN SecondaryEmailID VARCHAR(200),
  IN PhoneNo1 VARCHAR(50), IN PhoneNo2 VARCHAR(50), IN MobileNo VARCHAR(50), IN FaxNo VARCHAR(50),
  IN BranchCurrency VARCHAR(10), IN Status VARCHAR(20), IN BalanceType VARCHAR(10), IN BranchLogo VARCHAR(500),
  IN EmailSignature TEXT, IN Website VARCHAR(300), IN PAN_Number VARCHAR(50), IN ServiceTaxRegNo VARCHAR(50),
  IN CreatedBy VARCHAR(50), OUT id VARCHAR(10), IN BalanceCheck VARCHAR(10))
COMMENT 'SET NOCOUNT ON'
BEGIN
  DECLARE newID INT;
  SET id = NULL;
  IF NOT EXISTS (SELECT 1 FROM AgencyMaster a WHERE a.AgencyID = AgencyID) THEN
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Agency not found';
  END IF;
  INSERT INTO BranchMaster (AgencyID, AgencyAdminID, BranchName, ContactName, Address1, Address2, City, State,
      Country, Zipcode, PrimaryEmailID, SecondaryEmailID, PhoneNo1, PhoneNo2, MobileNo, FaxNo, BranchCurrency,
      Status, BalanceType, BalanceCheck, BranchLogo, EmailSignature, Website, PAN_Number, ServiceTaxRegNo,
      CreatedBy, CreatedDate)
  VALUES (AgencyID, AgencyAdminID, BranchName, ContactName, Address1, Address2, City, State,
      Country, Zipcode, PrimaryEmailID, SecondaryEmailID, PhoneNo1, PhoneNo2, MobileNo, FaxNo, BranchCurrency,
      Status, IF(LOWER(TRIM(BalanceType)) IN ('true', '1'), 1, 0), BalanceCheck, BranchLogo, EmailSignature,
      Website, PAN_Number, ServiceTaxRegNo, CreatedBy, NOW());
  SET newID = LAST_INSERT_ID();
  UPDATE BranchMaster SET BranchCode = CONCAT('BR', LPAD(newID, 5, '0')) WHERE BranchMaster.BranchID = newID;
  SET id = CAST(newID AS CHAR);
END //

-- UpdateBranchDetails (@GolbalAccountUsage, sic, is the branch's BalanceType)
DROP PROCEDURE IF EXISTS B2B_UpdateBranchMaster //
CREATE PROCEDURE B2B_UpdateBranchMaster(
  IN BranchID VARCHAR(20), IN BranchName VARCHAR(200), IN ContactName VARCHAR(200),
  IN Address1 VARCHAR(500), IN Address2 VARCHAR(500), IN City VARCHAR(100), IN State VARCHAR(100),
  IN Country VARCHAR(100), IN Zipcode VARCHAR(20), IN PrimaryEmailID VARCHAR(200), IN SecondaryEmailID VARCHAR(200),
  IN PhoneNo1 VARCHAR(50), IN PhoneNo2 VARCHAR(50), IN MobileNo VARCHAR(50), IN FaxNo VARCHAR(50),
  IN BranchCurrency VARCHAR(10), IN Status VARCHAR(20), IN BranchLogo VARCHAR(500), IN EmailSignature TEXT,
  IN WebsiteAddress VARCHAR(300), IN PAN_Number VARCHAR(50), IN GolbalAccountUsage VARCHAR(10),
  IN ServiceTaxRegNo VARCHAR(50), IN BalanceCheck VARCHAR(10), IN Modifiedby VARCHAR(50))
COMMENT 'SET NOCOUNT ON'
BEGIN
  UPDATE BranchMaster b
     SET b.BranchName = BranchName, b.ContactName = ContactName, b.Address1 = Address1, b.Address2 = Address2,
         b.City = City, b.State = State, b.Country = Country, b.Zipcode = Zipcode,
         b.PrimaryEmailID = PrimaryEmailID, b.SecondaryEmailID = SecondaryEmailID, b.PhoneNo1 = PhoneNo1,
         b.PhoneNo2 = PhoneNo2, b.MobileNo = MobileNo, b.FaxNo = FaxNo, b.BranchCurrency = BranchCurrency,
         b.Status = Status, b.BranchLogo = BranchLogo, b.EmailSignature = EmailSignature, b.Website = WebsiteAddress,
         b.PAN_Number = PAN_Number, b.BalanceType = IF(LOWER(TRIM(GolbalAccountUsage)) IN ('true', '1'), 1, 0),
         b.ServiceTaxRegNo = ServiceTaxRegNo, b.BalanceCheck = BalanceCheck,
         b.ModifiedBy = Modifiedby, b.ModifiedDate = NOW()
   WHERE b.BranchID = BranchID;
END //

-- BranchNameDuplicateCheck: the name is checked within one agency; column 0 = count ("0" = free).
DROP PROCEDURE IF EXISTS B2B_BranchNameDuplicateCheck //
CREATE PROCEDURE B2B_BranchNameDuplicateCheck(IN BranchName VARCHAR(200), IN AgencyID VARCHAR(20))
BEGIN
  SELECT COUNT(*) AS NameCount FROM BranchMaster b
   WHERE b.BranchName = TRIM(BranchName) AND b.AgencyID = AgencyID;
END //

-- GetBranchDetails (BranchID, UserID, AgencyID, Opt) and GetBranchDetails_Insert (BranchID, Opt):
-- one branch (BranchID given), else the agency's branches (AgencyID given), else all; with the agency's code and name.
-- A UserID of agency staff limits the list to that user's agency (and branch, for branch staff).
DROP PROCEDURE IF EXISTS B2B_GetBranchMaster //
CREATE PROCEDURE B2B_GetBranchMaster(IN BranchID VARCHAR(20), IN UserID VARCHAR(20), IN AgencyID VARCHAR(20),
                                     IN Opt VARCHAR(20))
BEGIN
  DECLARE vUserAgency INT DEFAULT NULL;
  DECLARE vUserBranch INT DEFAULT NULL;
  IF IFNULL(UserID, '') NOT IN ('', '0') THEN
    SET vUserAgency = (SELECT u.AgencyID FROM UserMaster u WHERE u.UserID = UserID);
    SET vUserBranch = (SELECT u.BranchID FROM UserMaster u WHERE u.UserID = UserID AND u.RoleType IN (2, 3, 4));
  END IF;
  SELECT b.*, a.AgencyCode, a.AgencyName
    FROM BranchMaster b JOIN AgencyMaster a ON a.AgencyID = b.AgencyID
   WHERE (IFNULL(BranchID, '') IN ('', '0') OR b.BranchID = BranchID)
     AND (IFNULL(AgencyID, '') IN ('', '0') OR b.AgencyID = AgencyID)
     AND (vUserAgency IS NULL OR b.AgencyID = vUserAgency)
     AND (vUserBranch IS NULL OR b.BranchID = vUserBranch)
   ORDER BY b.BranchID;
END //

-- GetAgencyBranch: the agency's branches a role may pick from: branch staff (roles 2-4) their own branch,
-- the agency admin and operator staff all of them.
DROP PROCEDURE IF EXISTS B2B_GetAgencyBranch //
CREATE PROCEDURE B2B_GetAgencyBranch(IN AgencyID INT, IN RoleID INT, IN UserID INT)
BEGIN
  SELECT b.BranchID, b.BranchCode, b.BranchName, b.BranchCurrency, b.AgencyID, b.Status
    FROM BranchMaster b
   WHERE b.AgencyID = AgencyID
     AND (IFNULL(RoleID, 0) NOT IN (2, 3, 4)
          OR b.BranchID = (SELECT u.BranchID FROM UserMaster u WHERE u.UserID = UserID))
   ORDER BY b.BranchName;
END //

-- ===================================================================== branch staff (UserMaster, 07_users.sql)
-- RoleType 2 Branch Manager, 3 Branch Supervisor (reports to a manager), 4 Branch User (reports to a supervisor);
-- UserMaster.BranchSupervisorID is the user one reports to. The lists below share one column set.

-- GetBranchManagerDetails
DROP PROCEDURE IF EXISTS B2B_GetBranchManager //
CREATE PROCEDURE B2B_GetBranchManager(IN AgencyID VARCHAR(20), IN BranchID VARCHAR(20), IN UserID VARCHAR(20),
    IN BranchManagerID VARCHAR(20), IN AgencyAdminID VARCHAR(20), IN Opt VARCHAR(20))
BEGIN
  SELECT u.UserID, u.AgencyID, u.BranchID, a.AgencyAdminID AS AdminID, u.UserID AS BranchManagerID,
         0 AS BranchSupervisorID, u.RoleType, r.RoleName AS Role, u.EMailID, u.Password, u.FirstName, u.LastName,
         a.AgencyName AS CompanyName, b.Address1 AS Address, b.City, b.State, b.Country, b.Zipcode, u.PhoneNo,
         u.MobileNo, u.Status, CONCAT_WS(' ', adm.FirstName, adm.LastName) AS AdminName, b.BranchCode,
         b.BranchName, b.BranchCurrency
    FROM UserMaster u
    JOIN BranchMaster b ON b.BranchID = u.BranchID
    JOIN AgencyMaster a ON a.AgencyID = b.AgencyID
    LEFT JOIN UserMaster adm ON adm.UserID = a.AgencyAdminID
    LEFT JOIN RoleMaster r ON r.RoleID = u.RoleType
   WHERE u.RoleType = 2
     AND (IFNULL(AgencyID, '') IN ('', '0') OR b.AgencyID = AgencyID)
     AND (IFNULL(BranchID, '') IN ('', '0') OR u.BranchID = BranchID)
     AND (IFNULL(BranchManagerID, '') IN ('', '0') OR u.UserID = BranchManagerID)
     AND (IFNULL(AgencyAdminID, '') IN ('', '0') OR a.AgencyAdminID = AgencyAdminID)
   ORDER BY b.BranchName, u.FirstName;
END //

-- GetBranchSupervisorDetails (7 strings) and GetBranchSupervisor (@AgencyID, @BranchID ints, 0 = any; @Opt)
DROP PROCEDURE IF EXISTS B2B_GetBranchSupervisor //
CREATE PROCEDURE B2B_GetBranchSupervisor(IN AgencyID VARCHAR(20), IN BranchID VARCHAR(20), IN UserID VARCHAR(20),
    IN AgencyAdminID VARCHAR(20), IN BranchManagerID VARCHAR(20), IN BranchSupervisorID VARCHAR(20),
    IN Opt VARCHAR(20))
BEGIN
  SELECT u.UserID, u.AgencyID, u.BranchID, a.AgencyAdminID AS AdminID, u.BranchSupervisorID AS BranchManagerID,
         u.UserID AS BranchSupervisorID, u.RoleType, r.RoleName AS Role, u.EMailID, u.Password, u.FirstName,
         u.LastName, a.AgencyName AS CompanyName, b.Address1 AS Address, b.City, b.State, b.Country, b.Zipcode,
         u.PhoneNo, u.MobileNo, u.Status, CONCAT_WS(' ', adm.FirstName, adm.LastName) AS AdminName, b.BranchCode,
         b.BranchName, b.BranchCurrency
    FROM UserMaster u
    JOIN BranchMaster b ON b.BranchID = u.BranchID
    JOIN AgencyMaster a ON a.AgencyID = b.AgencyID
    LEFT JOIN UserMaster adm ON adm.UserID = a.AgencyAdminID
    LEFT JOIN RoleMaster r ON r.RoleID = u.RoleType
   WHERE u.RoleType = 3
     AND (IFNULL(AgencyID, '') IN ('', '0') OR b.AgencyID = AgencyID)
     AND (IFNULL(BranchID, '') IN ('', '0') OR u.BranchID = BranchID)
     AND (IFNULL(BranchManagerID, '') IN ('', '0') OR u.BranchSupervisorID = BranchManagerID)
     AND (IFNULL(BranchSupervisorID, '') IN ('', '0') OR u.UserID = BranchSupervisorID)
     AND (IFNULL(AgencyAdminID, '') IN ('', '0') OR a.AgencyAdminID = AgencyAdminID)
   ORDER BY b.BranchName, u.FirstName;
END //

-- GetBranchUserDetails: branch users; UserID picks one of them.
DROP PROCEDURE IF EXISTS B2B_GetBranchUser //
CREATE PROCEDURE B2B_GetBranchUser(IN AgencyID VARCHAR(20), IN BranchID VARCHAR(20), IN AgencyAdminID VARCHAR(20),
    IN BranchManagerID VARCHAR(20), IN BranchSupervisorID VARCHAR(20), IN Opt VARCHAR(20), IN UserID VARCHAR(20))
BEGIN
  SELECT u.UserID, u.AgencyID, u.BranchID, a.AgencyAdminID AS AdminID, sup.BranchSupervisorID AS BranchManagerID,
         u.BranchSupervisorID, u.UserID AS BranchUserID, u.RoleType, r.RoleName AS Role, u.EMailID, u.Password,
         u.FirstName, u.LastName, a.AgencyName AS CompanyName, b.Address1 AS Address, b.City, b.State, b.Country,
         b.Zipcode, u.PhoneNo, u.MobileNo, u.Status, CONCAT_WS(' ', adm.FirstName, adm.LastName) AS AdminName,
         b.BranchCode, b.BranchName, b.BranchCurrency
    FROM UserMaster u
    JOIN BranchMaster b ON b.BranchID = u.BranchID
    JOIN AgencyMaster a ON a.AgencyID = b.AgencyID
    LEFT JOIN UserMaster sup ON sup.UserID = u.BranchSupervisorID
    LEFT JOIN UserMaster adm ON adm.UserID = a.AgencyAdminID
    LEFT JOIN RoleMaster r ON r.RoleID = u.RoleType
   WHERE u.RoleType = 4
     AND (IFNULL(AgencyID, '') IN ('', '0') OR b.AgencyID = AgencyID)
     AND (IFNULL(BranchID, '') IN ('', '0') OR u.BranchID = BranchID)
     AND (IFNULL(BranchSupervisorID, '') IN ('', '0') OR u.BranchSupervisorID = BranchSupervisorID)
     AND (IFNULL(BranchManagerID, '') IN ('', '0') OR sup.BranchSupervisorID = BranchManagerID)
     AND (IFNULL(AgencyAdminID, '') IN ('', '0') OR a.AgencyAdminID = AgencyAdminID)
     AND (IFNULL(UserID, '') IN ('', '0') OR u.UserID = UserID)
   ORDER BY b.BranchName, u.FirstName;
END //

-- GetBranchManagerDetailsByBranchID: the branch's managers for a drop-down.
DROP PROCEDURE IF EXISTS B2B_GetBranchManagerNameByBranchID //
CREATE PROCEDURE B2B_GetBranchManagerNameByBranchID(IN BranchID VARCHAR(20))
BEGIN
  SELECT u.UserID AS BranchManagerID, CONCAT_WS(' ', u.FirstName, u.LastName) AS BranchManagerName, u.EMailID
    FROM UserMaster u WHERE u.RoleType = 2 AND u.BranchID = BranchID ORDER BY u.FirstName;
END //

-- GetBranchSupervisorDetailsByBranchManagerID: the supervisors under a manager in the branch.
DROP PROCEDURE IF EXISTS B2B_GetBranchSupervisorNameByBranchID //
CREATE PROCEDURE B2B_GetBranchSupervisorNameByBranchID(IN BranchManagerID VARCHAR(20), IN BranchID VARCHAR(20))
BEGIN
  SELECT u.UserID AS BranchSupervisorID, CONCAT_WS(' ', u.FirstName, u.LastName) AS BranchSupervisorName, u.EMailID
    FROM UserMaster u
   WHERE u.RoleType = 3 AND u.BranchID = BranchID
     AND (IFNULL(BranchManagerID, '') IN ('', '0') OR u.BranchSupervisorID = BranchManagerID)
   ORDER BY u.FirstName;
END //

-- GetBranchDetailsByAgencyID: the agency's branches for a drop-down.
DROP PROCEDURE IF EXISTS B2B_GetBranchNameByAgencyID //
CREATE PROCEDURE B2B_GetBranchNameByAgencyID(IN AgencyID VARCHAR(20))
BEGIN
  SELECT b.BranchID, b.BranchName, b.BranchCode, b.BranchCurrency, b.Status
    FROM BranchMaster b WHERE b.AgencyID = AgencyID ORDER BY b.BranchName;
END //

-- ===================================================================== markups and contracts

-- InsertMarkupDetails: a new markup for an agency, service and airline (an existing one is refused by the key).
DROP PROCEDURE IF EXISTS B2B_InsertMarkupDetails //
CREATE PROCEDURE B2B_InsertMarkupDetails(
  IN AgencyCode VARCHAR(20), IN ServiceType VARCHAR(50), IN AirlineCode VARCHAR(20), IN AirlineName VARCHAR(200),
  IN MarkUpType VARCHAR(20), IN MarkupAmount VARCHAR(30), IN CreatedBy VARCHAR(50))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO AgencyMarkupDetails (AgencyCode, ServiceType, AirlineCode, AirlineName, MarkUpType, MarkupAmount,
      CreatedBy, CreatedDate)
  VALUES (AgencyCode, ServiceType, IFNULL(AirlineCode, ''), AirlineName, MarkUpType,
      IFNULL(NULLIF(TRIM(MarkupAmount), ''), 0), CreatedBy, NOW());
END //

-- UpdateMarkupDetails (agency set: AgencyCode, ServiceType, AirlineCode, ...) and
-- UpdateMarkupDetailsForBranch (branch set: BranchCode, BranchMarkUpPercentage, BranchMarkUpValue, Opt).
DROP PROCEDURE IF EXISTS B2B_UpdateMarkupDetails //
CREATE PROCEDURE B2B_UpdateMarkupDetails(
  IN AgencyCode VARCHAR(20), IN ServiceType VARCHAR(50), IN AirlineCode VARCHAR(20), IN AirlineName VARCHAR(200),
  IN MarkUpType VARCHAR(20), IN MarkupAmount VARCHAR(30), IN ModifiedBy VARCHAR(50),
  IN BranchMarkUpPercentage VARCHAR(30), IN BranchMarkUpValue VARCHAR(30), IN BranchCode VARCHAR(30),
  IN Opt VARCHAR(20))
COMMENT 'SET NOCOUNT ON'
BEGIN
  IF BranchCode IS NOT NULL THEN
    UPDATE BranchMaster b
       SET b.BranchMarkUpPercentage = IFNULL(NULLIF(TRIM(BranchMarkUpPercentage), ''), 0),
           b.BranchMarkUpValue = IFNULL(NULLIF(TRIM(BranchMarkUpValue), ''), 0),
           b.ModifiedDate = NOW()
     WHERE b.BranchCode = BranchCode;
  ELSE
    UPDATE AgencyMarkupDetails m
       SET m.AirlineName = AirlineName, m.MarkUpType = MarkUpType,
           m.MarkupAmount = IFNULL(NULLIF(TRIM(MarkupAmount), ''), 0),
           m.ModifiedBy = ModifiedBy, m.ModifiedDate = NOW()
     WHERE m.AgencyCode = AgencyCode AND m.ServiceType = ServiceType AND m.AirlineCode = IFNULL(AirlineCode, '');
  END IF;
END //

-- InsertContractDetails: its caller wants the row count 1 or 2, which is what MariaDB's
-- INSERT ... ON DUPLICATE KEY UPDATE gives (1 = first contract of the agency, 2 = changed);
-- an unknown agency changes nothing (0, "Updated Failed").
DROP PROCEDURE IF EXISTS B2B_InsertContractDetails //
CREATE PROCEDURE B2B_InsertContractDetails(
  IN AgencyCode VARCHAR(20), IN Contract VARCHAR(100), IN OldContractValue VARCHAR(100),
  IN OldChequeValue VARCHAR(100), IN Type VARCHAR(50), IN Cheque VARCHAR(100), IN CreatedBy VARCHAR(50))
BEGIN
  INSERT INTO AgencyContractDetails (AgencyCode, ContractValue, ChequeValue, OldContractValue, OldChequeValue,
      Type, CreatedBy, CreatedDate)
  SELECT a.AgencyCode, Contract, Cheque, OldContractValue, OldChequeValue, Type, CreatedBy, NOW()
    FROM AgencyMaster a WHERE a.AgencyCode = AgencyCode
  ON DUPLICATE KEY UPDATE ContractValue = VALUES(ContractValue), ChequeValue = VALUES(ChequeValue),
      OldContractValue = VALUES(OldContractValue), OldChequeValue = VALUES(OldChequeValue),
      Type = VALUES(Type), CreatedBy = VALUES(CreatedBy), ModifiedDate = NOW();
END //

DELIMITER ;
