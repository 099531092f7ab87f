-- 06_agency.sql: agencies, branches, their basic settings, markups and contracts.
-- Owns AgencyMaster and BranchMaster (other areas read them; later files may ALTER-add columns).
-- Ids: AgencyMaster.AgencyID and BranchMaster.BranchID are INT AUTO_INCREMENT; AgencyCode / BranchCode
-- are the text codes other services use (eBoss, markups, balances), made on insert.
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
  -- basic settings (the given SQL of UpdateBasicSettingsForBranch)
  DisplayLogoOnVoucher VARCHAR(10) DEFAULT 'false',
  DisplayLogoOnETicket VARCHAR(10) DEFAULT 'false',
  SearchResultRate     VARCHAR(20),
  HotelPriceDisplay    VARCHAR(20),
  -- branch markup (UpdateMarkupDetailsForBranch)
  BranchMarkUpPercentage DECIMAL(18,2) DEFAULT 0,
  BranchMarkUpValue      DECIMAL(18,2) DEFAULT 0,
  -- low balance alert (written by 08_balance's B2B_UpdateLowBalance)
  LowBalanceAmount     DECIMAL(18,2) DEFAULT 0,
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
