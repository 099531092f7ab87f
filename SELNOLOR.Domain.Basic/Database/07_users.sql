-- 07_users.sql: users and login, the login and change logs, roles and privileges, and the location and
-- organisation masters (geographies, countries, states, cities, departments, designations, business types).
-- Re-runnable: CREATE TABLE IF NOT EXISTS, INSERT IGNORE seeds, DROP PROCEDURE IF EXISTS.
-- Procedures whose caller tests ExecuteNonQuery for -1 (or ignores it) carry COMMENT 'SET NOCOUNT ON'.
-- Parameters carry the names the C# sends; inside a procedure a parameter hides a column of the same name,
-- so every column is qualified by its table alias.
--
-- UserMaster holds every user: agency staff (UserType 'B2B'), the operator's own staff (IsTripmakerUser = 1)
-- and closed-user-group sign-ups (UserType 'CUG'). RoleType is a RoleMaster.RoleID:
--   1 Agency Admin, 2 Branch Manager, 3 Branch Supervisor, 4 Branch User (agency side),
--   5 Super Admin, 6 Sales Manager, 7 Operations Executive (operator side).
-- BranchSupervisorID is the user one reports to: a branch manager for a supervisor, a supervisor for a branch user.
-- A user's e-mail is unique over the whole table.

CREATE TABLE IF NOT EXISTS GeographyMaster (
  GeographyID   INT PRIMARY KEY,
  GeographyName VARCHAR(100) NOT NULL
);

CREATE TABLE IF NOT EXISTS CountryMaster (
  CountryID   INT PRIMARY KEY,
  CountryCode VARCHAR(10)  NOT NULL,
  CountryName VARCHAR(100) NOT NULL,
  GeographyID INT NOT NULL,
  UNIQUE KEY UX_CountryMaster_Code (CountryCode)
);

CREATE TABLE IF NOT EXISTS StateMaster (
  StateID   INT PRIMARY KEY,
  CountryID INT NOT NULL,
  StateName VARCHAR(100) NOT NULL,
  KEY IX_StateMaster_Country (CountryID)
);

CREATE TABLE IF NOT EXISTS CityMaster (
  CityID    INT PRIMARY KEY,
  StateID   INT NOT NULL,
  CountryID INT NOT NULL,
  CityName  VARCHAR(100) NOT NULL,
  KEY IX_CityMaster_State (StateID),
  KEY IX_CityMaster_Country (CountryID)
);

CREATE TABLE IF NOT EXISTS DepartmentMaster (
  DepartmentID   INT PRIMARY KEY,
  DepartmentName VARCHAR(100) NOT NULL
);

-- IsMultiUserAllowed: more than one user of this designation may hold the same location.
CREATE TABLE IF NOT EXISTS DesignationMaster (
  DesignationID      INT PRIMARY KEY,
  DepartmentID       INT NOT NULL,
  DesignationName    VARCHAR(100) NOT NULL,
  IsMultiUserAllowed TINYINT NOT NULL DEFAULT 1,
  IsSalesManager     TINYINT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS BusinessTypeMaster (
  BusinessTypeID   INT PRIMARY KEY,
  BusinessTypeName VARCHAR(100) NOT NULL
);

-- RoleLevel: a role grants (GetRoleAccess) only the roles of its own side below its level.
CREATE TABLE IF NOT EXISTS RoleMaster (
  RoleID          INT PRIMARY KEY,
  RoleName        VARCHAR(100) NOT NULL,
  IsTripmakerUser TINYINT NOT NULL DEFAULT 0,
  RoleLevel       INT NOT NULL
);

CREATE TABLE IF NOT EXISTS UserMaster (
  UserID             INT AUTO_INCREMENT PRIMARY KEY,
  UserType           VARCHAR(10)  NOT NULL DEFAULT 'B2B',
  FirstName          VARCHAR(100),
  LastName           VARCHAR(100),
  PhoneNo            VARCHAR(50),
  MobileNo           VARCHAR(50),
  EMailID            VARCHAR(200) NOT NULL,
  Password           VARCHAR(200) NOT NULL,
  RoleType           INT NULL,
  AgencyID           INT NULL,
  BranchID           INT NULL,
  BranchSupervisorID INT NULL,
  Status             VARCHAR(20)  DEFAULT '1',
  DepartmentID       INT NULL,
  DesignationID      INT NULL,
  BusinessTypeID     INT NULL,
  GeographyID        INT NULL,
  CountryID          INT NULL,
  StateID            INT NULL,
  CityID             INT NULL,
  IsTripmakerUser    TINYINT NOT NULL DEFAULT 0,
  LastLoginDate      DATETIME NULL,
  CreatedBy          VARCHAR(50),
  CreatedDate        DATETIME DEFAULT CURRENT_TIMESTAMP,
  ModifiedBy         VARCHAR(50),
  ModifiedDate       DATETIME NULL,
  UNIQUE KEY UX_UserMaster_EMail (EMailID),
  KEY IX_UserMaster_Agency (AgencyID, BranchID)
);

-- One row a login the front end reports (StoreLoginDetails); the password it sends is not kept.
CREATE TABLE IF NOT EXISTS UserLoginDetails (
  LoginID     INT AUTO_INCREMENT PRIMARY KEY,
  UserName    VARCHAR(200),
  OSName      VARCHAR(100),
  MechineName VARCHAR(100),
  WindowsUser VARCHAR(100),
  DomainName  VARCHAR(100),
  IPAddress   VARCHAR(50),
  Processor   VARCHAR(100),
  Browser     VARCHAR(200),
  SessionID   VARCHAR(100),
  LoginDate   DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- A change made to a user's profile (InsertUserLog).
CREATE TABLE IF NOT EXISTS UserChangeLog (
  LogID              INT AUTO_INCREMENT PRIMARY KEY,
  UserID             VARCHAR(20),
  TypeOfChange       VARCHAR(50),
  FieldName          VARCHAR(100),
  OldValue           VARCHAR(1000),
  NewValue           VARCHAR(1000),
  UserUpdatedEmailId VARCHAR(200),
  UpdatedBy          VARCHAR(50),
  UpdatedDate        DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- A package enquiry from the closed-user-group site (StoreEnquiryDetails).
CREATE TABLE IF NOT EXISTS PackageEnquiryDetails (
  PKG_ENQUIRYSEQ INT AUTO_INCREMENT PRIMARY KEY,
  PKG_LOGINUSER  VARCHAR(50),
  PKG_NAME       VARCHAR(100),
  PKG_LASTNAME   VARCHAR(100),
  PKG_MOBILE     VARCHAR(50),
  PKG_EMAIL      VARCHAR(200),
  PKG_MESSAGE    TEXT,
  PKG_SUBJECT    VARCHAR(300),
  PKG_ADDRESS    VARCHAR(500),
  PKG_CITY       VARCHAR(100),
  PKG_NOOFNIGHTS INT NULL,
  PKG_ADULTS     INT NULL,
  PKG_CHILDREN   INT NULL,
  PKG_INFANT     INT NULL,
  PKG_REFERENCE  VARCHAR(200),
  PKG_DATE       VARCHAR(30),
  PKG_CREATEDDATE DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS PrivilegeGroupMaster (
  PrivilegeGroupID INT PRIMARY KEY,
  GroupName        VARCHAR(100) NOT NULL
);

-- Written by ManagePrivilegeDetails (sp_PrivilegeDetails).
CREATE TABLE IF NOT EXISTS PrivilegeMaster (
  PrivilegeID          INT AUTO_INCREMENT PRIMARY KEY,
  PrivilegeName        VARCHAR(100) NOT NULL,
  PrivilegeDescription VARCHAR(500),
  PrivilegeGroupID     INT NULL,
  LinkText             VARCHAR(100),
  LinkURL              VARCHAR(500),
  CreatedDate          DATETIME DEFAULT CURRENT_TIMESTAMP,
  ModifiedDate         DATETIME NULL,
  UNIQUE KEY UX_PrivilegeMaster_Name (PrivilegeName)
);

-- The privileges a role holds (no operation writes it; it is kept by the administrators).
CREATE TABLE IF NOT EXISTS RolePrivilege (
  RoleID      INT NOT NULL,
  PrivilegeID INT NOT NULL,
  PRIMARY KEY (RoleID, PrivilegeID)
);

-- ===================================================================== seed master rows (read only)

INSERT IGNORE INTO GeographyMaster (GeographyID, GeographyName) VALUES
  (1, 'Middle East'), (2, 'Asia'), (3, 'Europe');

INSERT IGNORE INTO CountryMaster (CountryID, CountryCode, CountryName, GeographyID) VALUES
  (1, 'AE', 'United Arab Emirates', 1), (2, 'SA', 'Saudi Arabia', 1), (3, 'IN', 'India', 2), (4, 'GB', 'United Kingdom', 3);

INSERT IGNORE INTO StateMaster (StateID, CountryID, StateName) VALUES
  (1, 1, 'Dubai'), (2, 1, 'Abu Dhabi'), (3, 2, 'Riyadh Province'), (4, 3, 'Maharashtra'), (5, 3, 'Karnataka'),
  (6, 4, 'England');

INSERT IGNORE INTO CityMaster (CityID, StateID, CountryID, CityName) VALUES
  (1, 1, 1, 'Dubai'), (2, 2, 1, 'Abu Dhabi'), (3, 2, 1, 'Al Ain'), (4, 3, 2, 'Riyadh'), (5, 4, 3, 'Mumbai'),
  (6, 4, 3, 'Pune'), (7, 5, 3, 'Bengaluru'), (8, 6, 4, 'London');

INSERT IGNORE INTO DepartmentMaster (DepartmentID, DepartmentName) VALUES
  (1, 'Management'), (2, 'Sales'), (3, 'Operations');

INSERT IGNORE INTO DesignationMaster (DesignationID, DepartmentID, DesignationName, IsMultiUserAllowed, IsSalesManager) VALUES
  (1, 1, 'General Manager', 0, 0), (2, 2, 'Sales Manager', 0, 1), (3, 2, 'Sales Executive', 1, 0),
  (4, 3, 'Operations Executive', 1, 0);

INSERT IGNORE INTO BusinessTypeMaster (BusinessTypeID, BusinessTypeName) VALUES
  (1, 'Hotels'), (2, 'Flights'), (3, 'Transfers');

INSERT IGNORE INTO RoleMaster (RoleID, RoleName, IsTripmakerUser, RoleLevel) VALUES
  (1, 'Agency Admin', 0, 1), (2, 'Branch Manager', 0, 2), (3, 'Branch Supervisor', 0, 3), (4, 'Branch User', 0, 4),
  (5, 'Super Admin', 1, 1), (6, 'Sales Manager', 1, 2), (7, 'Operations Executive', 1, 3);

INSERT IGNORE INTO PrivilegeGroupMaster (PrivilegeGroupID, GroupName) VALUES
  (1, 'Bookings'), (2, 'Reports'), (3, 'Administration');

DELIMITER //

-- ===================================================================== users

-- InsertUserDetails (@IsLanvetixUser is the operator-staff flag, stored as IsTripmakerUser).
DROP PROCEDURE IF EXISTS B2B_InsertUserDetails //
CREATE PROCEDURE B2B_InsertUserDetails(
  IN FirstName VARCHAR(100), IN LastName VARCHAR(100), IN PhoneNo VARCHAR(50), IN MobileNo VARCHAR(50),
  IN EMailID VARCHAR(200), IN Password VARCHAR(200), IN RoleType VARCHAR(20), IN AgencyID VARCHAR(20),
  IN BranchID VARCHAR(20), IN BranchSupervisorID VARCHAR(20), IN Status VARCHAR(20), IN DepartmentID VARCHAR(20),
  IN DesignationID VARCHAR(20), IN BusinessTypeID VARCHAR(20), IN GeographyID VARCHAR(20), IN CountryID VARCHAR(20),
  IN StateID VARCHAR(20), IN CityID VARCHAR(20), IN IsLanvetixUser VARCHAR(10), IN CreatedBy VARCHAR(50))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO UserMaster (UserType, FirstName, LastName, PhoneNo, MobileNo, EMailID, Password, RoleType, AgencyID,
      BranchID, BranchSupervisorID, Status, DepartmentID, DesignationID, BusinessTypeID, GeographyID, CountryID,
      StateID, CityID, IsTripmakerUser, CreatedBy, CreatedDate)
  VALUES ('B2B', FirstName, LastName, PhoneNo, MobileNo, TRIM(EMailID), Password, NULLIF(TRIM(RoleType), ''),
      NULLIF(TRIM(AgencyID), ''), NULLIF(TRIM(BranchID), ''), NULLIF(TRIM(BranchSupervisorID), ''),
      IFNULL(NULLIF(TRIM(Status), ''), '1'), NULLIF(TRIM(DepartmentID), ''), NULLIF(TRIM(DesignationID), ''),
      NULLIF(TRIM(BusinessTypeID), ''), NULLIF(TRIM(GeographyID), ''), NULLIF(TRIM(CountryID), ''),
      NULLIF(TRIM(StateID), ''), NULLIF(TRIM(CityID), ''),
      IF(LOWER(TRIM(IsLanvetixUser)) IN ('1', 'true'), 1, 0), CreatedBy, NOW());
END //

-- B2B_CheckEmailID: a row for a user who already has the e-mail, none when it is free.
DROP PROCEDURE IF EXISTS B2B_CheckEmailID //
CREATE PROCEDURE B2B_CheckEmailID(IN EMailID VARCHAR(200))
BEGIN
  SELECT u.UserID, u.EMailID, u.UserType FROM UserMaster u WHERE u.EMailID = TRIM(EMailID);
END //

-- GetProfileDetails: the user's profile, with the fields UpdateProfileDetails sends under the same names;
-- the stored password is not sent back (a blank one keeps it on update).
DROP PROCEDURE IF EXISTS B2BGetProfileDetails //
CREATE PROCEDURE B2BGetProfileDetails(IN UserID VARCHAR(20))
BEGIN
  SELECT u.UserID, u.EMailID, u.FirstName, u.LastName, u.PhoneNo, u.MobileNo, u.RoleType,
         r.RoleName, u.Status, u.AgencyID, u.BranchID, u.BranchSupervisorID, u.DepartmentID, u.DesignationID,
         u.BusinessTypeID, u.IsTripmakerUser, u.GeographyID AS GeographyId, u.CountryID AS CountryId,
         u.StateID AS StateId, u.CityID AS CityId, c.CountryName, s.StateName, ci.CityName,
         u.LastLoginDate, u.CreatedDate, u.ModifiedBy, u.ModifiedDate
    FROM UserMaster u
    LEFT JOIN RoleMaster r     ON r.RoleID = u.RoleType
    LEFT JOIN CountryMaster c  ON c.CountryID = u.CountryID
    LEFT JOIN StateMaster s    ON s.StateID = u.StateID
    LEFT JOIN CityMaster ci    ON ci.CityID = u.CityID
   WHERE u.UserID = UserID;
END //

-- UpdateProfileDetails: a blank password keeps the one stored.
DROP PROCEDURE IF EXISTS B2B_UpdateProfileDetails //
CREATE PROCEDURE B2B_UpdateProfileDetails(
  IN UserID VARCHAR(20), IN EMailID VARCHAR(200), IN Password VARCHAR(200), IN FirstName VARCHAR(100),
  IN LastName VARCHAR(100), IN PhoneNo VARCHAR(50), IN MobileNo VARCHAR(50), IN RoleType VARCHAR(20),
  IN Status VARCHAR(20), IN IsTripmakerUser VARCHAR(10), IN GeographyId VARCHAR(20), IN CountryId VARCHAR(20),
  IN StateId VARCHAR(20), IN CityId VARCHAR(20), IN ModifiedBy VARCHAR(50))
COMMENT 'SET NOCOUNT ON'
BEGIN
  UPDATE UserMaster u
     SET u.EMailID = TRIM(EMailID),
         u.Password = IFNULL(NULLIF(Password, ''), u.Password),
         u.FirstName = FirstName, u.LastName = LastName, u.PhoneNo = PhoneNo, u.MobileNo = MobileNo,
         u.RoleType = NULLIF(TRIM(RoleType), ''), u.Status = IFNULL(NULLIF(TRIM(Status), ''), u.Status),
         u.IsTripmakerUser = IF(LOWER(TRIM(IsTripmakerUser)) IN ('1', 'true'), 1, 0),
         u.GeographyID = NULLIF(TRIM(GeographyId), ''), u.CountryID = NULLIF(TRIM(CountryId), ''),
         u.StateID = NULLIF(TRIM(StateId), ''), u.CityID = NULLIF(TRIM(CityId), ''),
         u.ModifiedBy = ModifiedBy, u.ModifiedDate = NOW()
   WHERE u.UserID = UserID;
END //

-- InsertUserLog
DROP PROCEDURE IF EXISTS B2B_InsertUserLog //
CREATE PROCEDURE B2B_InsertUserLog(
  IN UserID VARCHAR(20), IN TypeOfChange VARCHAR(50), IN FieldName VARCHAR(100), IN OldValue VARCHAR(1000),
  IN NewValue VARCHAR(1000), IN UserUpdatedEmailId VARCHAR(200), IN UpdatedBy VARCHAR(50))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO UserChangeLog (UserID, TypeOfChange, FieldName, OldValue, NewValue, UserUpdatedEmailId, UpdatedBy,
      UpdatedDate)
  VALUES (UserID, TypeOfChange, FieldName, OldValue, NewValue, UserUpdatedEmailId, UpdatedBy, NOW());
END //

-- CheckMultiUserAllowed: Status 1 when a user of this designation may be added at this location
-- (the designation allows several, or no active user of it holds the same place yet), else 0.
DROP PROCEDURE IF EXISTS B2B_CheckMultiUserAllowed //
CREATE PROCEDURE B2B_CheckMultiUserAllowed(
  IN DepartmentID VARCHAR(20), IN DesignationID VARCHAR(20), IN BusinessTypeID VARCHAR(20),
  IN GeographyID VARCHAR(20), IN CountryID VARCHAR(20), IN StateID VARCHAR(20), IN CityID VARCHAR(20))
BEGIN
  SELECT CASE
           WHEN IFNULL((SELECT d.IsMultiUserAllowed FROM DesignationMaster d
                         WHERE d.DesignationID = NULLIF(TRIM(DesignationID), '')), 1) = 1 THEN 1
           WHEN EXISTS (SELECT 1 FROM UserMaster u
                         WHERE u.DepartmentID <=> NULLIF(TRIM(DepartmentID), '')
                           AND u.DesignationID <=> NULLIF(TRIM(DesignationID), '')
                           AND u.BusinessTypeID <=> NULLIF(TRIM(BusinessTypeID), '')
                           AND u.GeographyID <=> NULLIF(TRIM(GeographyID), '')
                           AND u.CountryID <=> NULLIF(TRIM(CountryID), '')
                           AND u.StateID <=> NULLIF(TRIM(StateID), '')
                           AND u.CityID <=> NULLIF(TRIM(CityID), '')
                           AND IFNULL(u.Status, '1') NOT IN ('0', 'false', 'Inactive')) THEN 0
           ELSE 1
         END AS Status;
END //

-- GetMeldavosUserDetails: the operator's own staff, by geography and user ('' or 0 = any).
-- Opt 'Active' lists only active users; any other value lists all.
DROP PROCEDURE IF EXISTS B2B_GetMeldavoUser //
CREATE PROCEDURE B2B_GetMeldavoUser(IN GeographyID VARCHAR(20), IN UserID VARCHAR(20), IN Opt VARCHAR(20))
BEGIN
  SELECT u.UserID, u.FirstName, u.LastName, CONCAT(u.FirstName, ' ', u.LastName) AS UserName, u.EMailID,
         u.PhoneNo, u.MobileNo, u.RoleType, r.RoleName, u.Status, u.DepartmentID, dp.DepartmentName,
         u.DesignationID, dg.DesignationName, u.BusinessTypeID, u.GeographyID, g.GeographyName,
         u.CountryID, u.StateID, u.CityID
    FROM UserMaster u
    LEFT JOIN RoleMaster r         ON r.RoleID = u.RoleType
    LEFT JOIN DepartmentMaster dp  ON dp.DepartmentID = u.DepartmentID
    LEFT JOIN DesignationMaster dg ON dg.DesignationID = u.DesignationID
    LEFT JOIN GeographyMaster g    ON g.GeographyID = u.GeographyID
   WHERE u.IsTripmakerUser = 1
     AND (GeographyID IS NULL OR TRIM(GeographyID) IN ('', '0') OR u.GeographyID = GeographyID)
     AND (UserID IS NULL OR TRIM(UserID) IN ('', '0') OR u.UserID = UserID)
     AND (IFNULL(Opt, '') <> 'Active' OR IFNULL(u.Status, '1') NOT IN ('0', 'false', 'Inactive'))
   ORDER BY u.FirstName, u.LastName, u.UserID;
END //

-- GetSalesManagers: active users of a sales-manager designation for a place ('' or 0 = any).
DROP PROCEDURE IF EXISTS B2B_GetSalesManagers //
CREATE PROCEDURE B2B_GetSalesManagers(IN CountryId VARCHAR(20), IN StateId VARCHAR(20), IN CityId VARCHAR(20))
BEGIN
  SELECT u.UserID AS SalesManagerID, CONCAT(u.FirstName, ' ', u.LastName) AS SalesManagerName, u.EMailID,
         u.MobileNo, u.CountryID, u.StateID, u.CityID
    FROM UserMaster u
    JOIN DesignationMaster d ON d.DesignationID = u.DesignationID AND d.IsSalesManager = 1
   WHERE IFNULL(u.Status, '1') NOT IN ('0', 'false', 'Inactive')
     AND (CountryId IS NULL OR TRIM(CountryId) IN ('', '0') OR u.CountryID = CountryId)
     AND (StateId IS NULL OR TRIM(StateId) IN ('', '0') OR u.StateID = StateId)
     AND (CityId IS NULL OR TRIM(CityId) IN ('', '0') OR u.CityID = CityId)
   ORDER BY SalesManagerName, u.UserID;
END //

-- GetSalesManagerDetails
DROP PROCEDURE IF EXISTS B2B_GetSalesManagerDetails //
CREATE PROCEDURE B2B_GetSalesManagerDetails(IN SalesManagerID INT)
BEGIN
  SELECT u.UserID AS SalesManagerID, u.FirstName, u.LastName, u.EMailID, u.PhoneNo, u.MobileNo,
         d.DesignationName, c.CountryName, s.StateName, ci.CityName
    FROM UserMaster u
    JOIN DesignationMaster d  ON d.DesignationID = u.DesignationID AND d.IsSalesManager = 1
    LEFT JOIN CountryMaster c ON c.CountryID = u.CountryID
    LEFT JOIN StateMaster s   ON s.StateID = u.StateID
    LEFT JOIN CityMaster ci   ON ci.CityID = u.CityID
   WHERE u.UserID = SalesManagerID;
END //

-- ===================================================================== login

-- GetLoginDetails / CUGGetLoginDetails: the active user with this e-mail and password, with the agency and
-- branch settings the front end keeps for the session; the balances are what the account can still spend
-- (08_balance.sql; a branch on its agency's balance shows the agency's).
-- @UserType 'CUG' finds closed-user-group sign-ups only; any other value finds the B2B and operator users.
DROP PROCEDURE IF EXISTS B2B_GetLoginDetails //
CREATE PROCEDURE B2B_GetLoginDetails(IN EMailID VARCHAR(200), IN Password VARCHAR(200), IN UserType VARCHAR(20))
BEGIN
  SELECT u.RoleType, u.UserID,
         IF(u.RoleType = 1, u.UserID, IFNULL(a.AgencyAdminID, 0)) AS AgencyAdminID,
         u.AgencyID, u.BranchID,
         CASE u.RoleType WHEN 2 THEN u.UserID WHEN 3 THEN IFNULL(u.BranchSupervisorID, 0)
                         WHEN 4 THEN IFNULL(sup.BranchSupervisorID, 0) ELSE 0 END AS BranchManagerID,
         CASE u.RoleType WHEN 3 THEN u.UserID WHEN 4 THEN IFNULL(u.BranchSupervisorID, 0) ELSE 0 END
           AS BranchSupervisorID,
         IF(u.RoleType = 4, u.UserID, 0) AS BranchUserID,
         u.EMailID, u.LastLoginDate, u.FirstName, u.LastName, u.PhoneNo, u.MobileNo,
         IFNULL(a.Country, c.CountryName) AS Country, IFNULL(a.State, s.StateName) AS State,
         a.AgencyName AS PageTitle, a.AgencyLogo,
         IFNULL(B2B_fnAvailableBalance(a.AgencyCode, ''), 0) AS AgencyAvailableBalance,
         a.AgencyCurrency, a.PccSlabID,
         IFNULL((SELECT cm.BranchCurrencyValue FROM CurrencyMaster cm WHERE cm.BranchCurrency = a.AgencyCurrency
                  ORDER BY cm.CurrencyID LIMIT 1), 1) AS AgencyCurrencyValue,
         b.BranchLogo,
         IFNULL(B2B_fnAvailableBalance(a.AgencyCode, IF(b.BalanceType = 1, '', b.BranchCode)), 0)
           AS BranchAvailableBalance,
         b.BranchCurrency,
         IFNULL((SELECT cm.BranchCurrencyValue FROM CurrencyMaster cm WHERE cm.BranchCurrency = b.BranchCurrency
                  ORDER BY cm.CurrencyID LIMIT 1), 1) AS BranchCurrencyValue,
         (SELECT m.MarkUpType FROM AgencyMarkupDetails m WHERE m.AgencyCode = a.AgencyCode
           ORDER BY m.MarkupID LIMIT 1) AS MarkUpType,
         (SELECT m.MarkupAmount FROM AgencyMarkupDetails m WHERE m.AgencyCode = a.AgencyCode
           ORDER BY m.MarkupID LIMIT 1) AS MarkupAmount,
         IFNULL(b.LowBalanceAmount, a.LowBalanceAmount) AS LowBalanceAmount,
         IFNULL(b.DisplayLogoOnVoucher, a.DisplayLogoOnVoucher) AS displaylogoonvoucher,
         IFNULL(b.DisplayLogoOnETicket, a.DisplayLogoOnETicket) AS displaylogooneticket,
         IFNULL(b.LowBalanceAlertTo, a.LowBalanceAlertTo) AS LowBalanceAlertTo,
         u.IsTripmakerUser AS IsSuperAdmin, u.IsTripmakerUser,
         a.AgencyCode, a.Status AS AgencyStatus, b.BranchCode, b.BalanceCheck, a.PGOption, a.IsCMTUser,
         a.ImportpnrStatus, a.EnabledSupplierList, a.RequestTimeFlag, a.IsEnableUserMarkup, a.IsShowUserMarkup,
         a.AgencyType
    FROM UserMaster u
    LEFT JOIN UserMaster sup    ON sup.UserID = u.BranchSupervisorID
    LEFT JOIN AgencyMaster a    ON a.AgencyID = u.AgencyID
    LEFT JOIN BranchMaster b    ON b.BranchID = u.BranchID
    LEFT JOIN CountryMaster c   ON c.CountryID = u.CountryID
    LEFT JOIN StateMaster s     ON s.StateID = u.StateID
   WHERE u.EMailID = TRIM(EMailID) AND BINARY u.Password = BINARY Password
     AND IFNULL(u.Status, '1') NOT IN ('0', 'false', 'Inactive')
     AND IF(IFNULL(UserType, '') = 'CUG', u.UserType = 'CUG', u.UserType <> 'CUG');
END //

-- StoreLoginDetails: the login is logged, and a user whose e-mail and password match gets it as LastLoginDate.
DROP PROCEDURE IF EXISTS B2B_StoreLoginDetails //
CREATE PROCEDURE B2B_StoreLoginDetails(
  IN UserName VARCHAR(200), IN Password VARCHAR(200), IN OSName VARCHAR(100), IN MechineName VARCHAR(100),
  IN WindowsUser VARCHAR(100), IN DomainName VARCHAR(100), IN IPAddress VARCHAR(50), IN Processor VARCHAR(100),
  IN Browser VARCHAR(200), IN SessionID VARCHAR(100))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO UserLoginDetails (UserName, OSName, MechineName, WindowsUser, DomainName, IPAddress, Processor,
      Browser, SessionID, LoginDate)
  VALUES (TRIM(UserName), OSName, MechineName, WindowsUser, DomainName, IPAddress, Processor, Browser, SessionID, NOW());
  UPDATE UserMaster u SET u.LastLoginDate = NOW()
   WHERE u.EMailID = TRIM(UserName) AND BINARY u.Password = BINARY Password;
END //

-- GetForgotPassword: the user with this e-mail in the agency (AgencyID 0 = any agency).
DROP PROCEDURE IF EXISTS CUG_GetPassword //
CREATE PROCEDURE CUG_GetPassword(IN EMailID VARCHAR(200), IN AgencyID INT)
BEGIN
  SELECT u.FirstName, u.LastName, u.Password
    FROM UserMaster u
   WHERE u.EMailID = TRIM(EMailID) AND (IFNULL(AgencyID, 0) = 0 OR u.AgencyID = AgencyID);
END //

-- StoreSignUpDetails: a row when the e-mail is taken by any user.
DROP PROCEDURE IF EXISTS CUG_IsExistisUser //
CREATE PROCEDURE CUG_IsExistisUser(IN EMailID VARCHAR(200))
BEGIN
  SELECT u.UserID, u.EMailID FROM UserMaster u WHERE u.EMailID = TRIM(EMailID);
END //

DROP PROCEDURE IF EXISTS CUG_InsertSignUpDetails //
CREATE PROCEDURE CUG_InsertSignUpDetails(
  IN FirstName VARCHAR(100), IN LastName VARCHAR(100), IN MobileNo VARCHAR(50), IN EMailID VARCHAR(200),
  IN Password VARCHAR(200), IN AgencyID VARCHAR(20), IN BranchID VARCHAR(20))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO UserMaster (UserType, FirstName, LastName, MobileNo, EMailID, Password, AgencyID, BranchID, Status,
      CreatedBy, CreatedDate)
  VALUES ('CUG', FirstName, LastName, MobileNo, TRIM(EMailID), Password, NULLIF(TRIM(AgencyID), ''),
      NULLIF(TRIM(BranchID), ''), '1', 'SignUp', NOW());
END //

-- StoreEnquiryDetails
DROP PROCEDURE IF EXISTS CUG_InsertEnquiryDetails //
CREATE PROCEDURE CUG_InsertEnquiryDetails(
  IN PKG_LOGINUSER VARCHAR(50), IN PKG_NAME VARCHAR(100), IN PKG_MOBILE VARCHAR(50), IN PKG_EMAIL VARCHAR(200),
  IN PKG_MESSAGE TEXT, IN PKG_SUBJECT VARCHAR(300), IN PKG_ADDRESS VARCHAR(500), IN PKG_LASTNAME VARCHAR(100),
  IN PKG_CITY VARCHAR(100), IN PKG_NOOFNIGHTS VARCHAR(10), IN PKG_ADULTS VARCHAR(10), IN PKG_CHILDREN VARCHAR(10),
  IN PKG_INFANT VARCHAR(10), IN PKG_REFERENCE VARCHAR(200), IN PKG_DATE VARCHAR(30))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO PackageEnquiryDetails (PKG_LOGINUSER, PKG_NAME, PKG_LASTNAME, PKG_MOBILE, PKG_EMAIL, PKG_MESSAGE,
      PKG_SUBJECT, PKG_ADDRESS, PKG_CITY, PKG_NOOFNIGHTS, PKG_ADULTS, PKG_CHILDREN, PKG_INFANT, PKG_REFERENCE,
      PKG_DATE, PKG_CREATEDDATE)
  VALUES (PKG_LOGINUSER, PKG_NAME, PKG_LASTNAME, PKG_MOBILE, PKG_EMAIL, PKG_MESSAGE, PKG_SUBJECT, PKG_ADDRESS,
      PKG_CITY, NULLIF(TRIM(PKG_NOOFNIGHTS), ''), NULLIF(TRIM(PKG_ADULTS), ''), NULLIF(TRIM(PKG_CHILDREN), ''),
      NULLIF(TRIM(PKG_INFANT), ''), PKG_REFERENCE, PKG_DATE, NOW());
END //

-- ===================================================================== roles and privileges

-- GetRoleAccess: the roles of one side (operator staff or agency) that a role may grant: those below its level
-- (RoleID 0 = all of that side).
DROP PROCEDURE IF EXISTS B2B_GetRoleAccess //
CREATE PROCEDURE B2B_GetRoleAccess(IN RoleID INT, IN IsTripmakersUser INT)
BEGIN
  SELECT r.RoleID, r.RoleName, r.RoleLevel
    FROM RoleMaster r
   WHERE r.IsTripmakerUser = IF(IFNULL(IsTripmakersUser, 0) = 0, 0, 1)
     AND r.RoleLevel > IFNULL((SELECT o.RoleLevel FROM RoleMaster o WHERE o.RoleID = RoleID), 0)
   ORDER BY r.RoleLevel, r.RoleID;
END //

-- GetRolePrivilege: the privileges the role holds, by group.
DROP PROCEDURE IF EXISTS B2B_GetRolePrivilege //
CREATE PROCEDURE B2B_GetRolePrivilege(IN RoleId VARCHAR(20))
BEGIN
  SELECT p.PrivilegeID, p.PrivilegeName, p.PrivilegeDescription, p.PrivilegeGroupID, g.GroupName,
         p.LinkText, p.LinkURL
    FROM RolePrivilege rp
    JOIN PrivilegeMaster p           ON p.PrivilegeID = rp.PrivilegeID
    LEFT JOIN PrivilegeGroupMaster g ON g.PrivilegeGroupID = p.PrivilegeGroupID
   WHERE rp.RoleID = RoleId
   ORDER BY p.PrivilegeGroupID, p.PrivilegeName;
END //

-- GetRolePrivilegeNew: every privilege, with HasAccess 1 where the role holds it (for editing a role).
DROP PROCEDURE IF EXISTS B2B_GetRolePrivilegeNew //
CREATE PROCEDURE B2B_GetRolePrivilegeNew(IN RoleId VARCHAR(20))
BEGIN
  SELECT p.PrivilegeID, p.PrivilegeName, p.PrivilegeDescription, p.PrivilegeGroupID, g.GroupName,
         p.LinkText, p.LinkURL, IF(rp.PrivilegeID IS NULL, 0, 1) AS HasAccess
    FROM PrivilegeMaster p
    LEFT JOIN PrivilegeGroupMaster g ON g.PrivilegeGroupID = p.PrivilegeGroupID
    LEFT JOIN RolePrivilege rp       ON rp.PrivilegeID = p.PrivilegeID AND rp.RoleID = RoleId
   ORDER BY p.PrivilegeGroupID, p.PrivilegeName;
END //

-- GetPrivilegeDetails / ManagePrivilegeDetails, by @QType:
--   'Select' the privileges (filtered by PrivilegeID and PrivilegeGroupID when given), 'Insert' a new one,
--   'Update' one by PrivilegeID, 'Delete' one by PrivilegeID (and its role links). Another QType is an error.
DROP PROCEDURE IF EXISTS sp_PrivilegeDetails //
CREATE PROCEDURE sp_PrivilegeDetails(
  IN PrivilegeID VARCHAR(20), IN PrivilegeName VARCHAR(100), IN PrivilegeDescription VARCHAR(500),
  IN PrivilegeGroupID VARCHAR(20), IN LinkText VARCHAR(100), IN LinkURL VARCHAR(500), IN QType VARCHAR(20))
COMMENT 'SET NOCOUNT ON'
BEGIN
  IF QType = 'Select' THEN
    SELECT p.PrivilegeID, p.PrivilegeName, p.PrivilegeDescription, p.PrivilegeGroupID, g.GroupName,
           p.LinkText, p.LinkURL
      FROM PrivilegeMaster p
      LEFT JOIN PrivilegeGroupMaster g ON g.PrivilegeGroupID = p.PrivilegeGroupID
     WHERE (PrivilegeID IS NULL OR TRIM(PrivilegeID) IN ('', '0') OR p.PrivilegeID = PrivilegeID)
       AND (PrivilegeGroupID IS NULL OR TRIM(PrivilegeGroupID) IN ('', '0') OR p.PrivilegeGroupID = PrivilegeGroupID)
     ORDER BY p.PrivilegeGroupID, p.PrivilegeName;
  ELSEIF QType = 'Insert' THEN
    INSERT INTO PrivilegeMaster (PrivilegeName, PrivilegeDescription, PrivilegeGroupID, LinkText, LinkURL, CreatedDate)
    VALUES (TRIM(PrivilegeName), PrivilegeDescription, NULLIF(TRIM(PrivilegeGroupID), ''), LinkText, LinkURL, NOW());
  ELSEIF QType = 'Update' THEN
    UPDATE PrivilegeMaster p
       SET p.PrivilegeName = TRIM(PrivilegeName), p.PrivilegeDescription = PrivilegeDescription,
           p.PrivilegeGroupID = NULLIF(TRIM(PrivilegeGroupID), ''), p.LinkText = LinkText, p.LinkURL = LinkURL,
           p.ModifiedDate = NOW()
     WHERE p.PrivilegeID = PrivilegeID;
  ELSEIF QType = 'Delete' THEN
    DELETE FROM RolePrivilege WHERE RolePrivilege.PrivilegeID = PrivilegeID;
    DELETE FROM PrivilegeMaster WHERE PrivilegeMaster.PrivilegeID = PrivilegeID;
  ELSE
    SIGNAL SQLSTATE '45000' SET MESSAGE_TEXT = 'Unknown QType';
  END IF;
END //

-- ===================================================================== location and organisation masters

-- GetCountryMaster, by @Opt: 'Country' (or 1) the countries, 'State' (or 2) the states of @CountryCode,
-- 'City' (or 3) the cities of @StateId. @UserId is not used.
DROP PROCEDURE IF EXISTS B2B_ToGetCountryMaster //
CREATE PROCEDURE B2B_ToGetCountryMaster(IN CountryCode VARCHAR(10), IN UserId VARCHAR(20), IN StateId VARCHAR(20),
  IN Opt VARCHAR(20))
BEGIN
  IF Opt IN ('State', '2') THEN
    SELECT s.StateID AS StateId, s.StateName, c.CountryCode
      FROM StateMaster s JOIN CountryMaster c ON c.CountryID = s.CountryID
     WHERE c.CountryCode = CountryCode
     ORDER BY s.StateName;
  ELSEIF Opt IN ('City', '3') THEN
    SELECT ci.CityID AS CityId, ci.CityName, ci.StateID AS StateId
      FROM CityMaster ci
     WHERE ci.StateID = StateId
     ORDER BY ci.CityName;
  ELSE
    SELECT c.CountryID AS CountryId, c.CountryCode, c.CountryName
      FROM CountryMaster c
     ORDER BY c.CountryName;
  END IF;
END //

-- GetCountry: the countries of a geography ('' or 0 = all). The department, designation and business type
-- are taken and not used.
DROP PROCEDURE IF EXISTS B2B_GetCountry //
CREATE PROCEDURE B2B_GetCountry(IN DepartmentID VARCHAR(20), IN DesignationID VARCHAR(20),
  IN BusinessTypeID VARCHAR(20), IN GeographyID VARCHAR(20))
BEGIN
  SELECT c.CountryID, c.CountryCode, c.CountryName, c.GeographyID
    FROM CountryMaster c
   WHERE (GeographyID IS NULL OR TRIM(GeographyID) IN ('', '0') OR c.GeographyID = GeographyID)
   ORDER BY c.CountryName;
END //

-- GetCountryByUserID: the user's country, or the countries of the user's geography when no country is set.
DROP PROCEDURE IF EXISTS USP_B2B_GetCountryByUserID //
CREATE PROCEDURE USP_B2B_GetCountryByUserID(IN UserID VARCHAR(20))
BEGIN
  SELECT c.CountryID, c.CountryCode, c.CountryName, c.GeographyID
    FROM UserMaster u
    JOIN CountryMaster c ON (u.CountryID IS NOT NULL AND c.CountryID = u.CountryID)
                         OR (u.CountryID IS NULL AND c.GeographyID = u.GeographyID)
   WHERE u.UserID = UserID
   ORDER BY c.CountryName;
END //

-- GetState: the states of a country (the other ids are taken and not used).
DROP PROCEDURE IF EXISTS B2B_GetState //
CREATE PROCEDURE B2B_GetState(IN DepartmentID VARCHAR(20), IN DesignationID VARCHAR(20),
  IN BusinessTypeID VARCHAR(20), IN GeographyID VARCHAR(20), IN CountryID VARCHAR(20))
BEGIN
  SELECT s.StateID, s.StateName, s.CountryID
    FROM StateMaster s
   WHERE s.CountryID = CountryID
   ORDER BY s.StateName;
END //

-- GetCity: the cities of a state of a country.
DROP PROCEDURE IF EXISTS B2B_GetCity //
CREATE PROCEDURE B2B_GetCity(IN DepartmentID VARCHAR(20), IN DesignationID VARCHAR(20),
  IN BusinessTypeID VARCHAR(20), IN GeographyID VARCHAR(20), IN CountryID VARCHAR(20), IN StateID VARCHAR(20))
BEGIN
  SELECT ci.CityID, ci.CityName, ci.StateID, ci.CountryID
    FROM CityMaster ci
   WHERE ci.StateID = StateID AND ci.CountryID = CountryID
   ORDER BY ci.CityName;
END //

DROP PROCEDURE IF EXISTS B2B_GetCityFromCountry //
CREATE PROCEDURE B2B_GetCityFromCountry(IN CountryID INT)
BEGIN
  SELECT ci.CityID, ci.CityName, ci.StateID, ci.CountryID
    FROM CityMaster ci
   WHERE ci.CountryID = CountryID
   ORDER BY ci.CityName;
END //

DROP PROCEDURE IF EXISTS B2B_GetDepartment //
CREATE PROCEDURE B2B_GetDepartment()
BEGIN
  SELECT d.DepartmentID, d.DepartmentName FROM DepartmentMaster d ORDER BY d.DepartmentName;
END //

DROP PROCEDURE IF EXISTS B2B_GetDesignation //
CREATE PROCEDURE B2B_GetDesignation(IN DepartmentID INT)
BEGIN
  SELECT d.DesignationID, d.DesignationName, d.DepartmentID, d.IsMultiUserAllowed
    FROM DesignationMaster d
   WHERE d.DepartmentID = DepartmentID
   ORDER BY d.DesignationName;
END //

DROP PROCEDURE IF EXISTS B2B_GetBussiness //
CREATE PROCEDURE B2B_GetBussiness()
BEGIN
  SELECT b.BusinessTypeID, b.BusinessTypeName FROM BusinessTypeMaster b ORDER BY b.BusinessTypeName;
END //

DELIMITER ;
