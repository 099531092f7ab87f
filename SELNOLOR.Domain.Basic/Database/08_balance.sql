-- 08_balance.sql: the ledger of holds and booking payments on an agency/branch account, balance checks,
-- low balance alerts, fund allocation between an agency and its branches, and the exception log.
--
-- An account is an agency (branch code '') or one of its branches (agency code + branch code), the same key as
-- AgencyBranchBalance (05_eboss.sql), which keeps the deposit, credit and payment-cycle days eBoss last gave.
-- A ledger row is open while ATD_HOLDCOMMITSTATUS is Hold or Commit and it is not invoiced: eBoss has not yet
-- taken that amount off the deposit, so it still lowers what the account can spend. Release and Invoiced close it.
-- Procedure parameters carry the callers' names; columns are always written with a table alias, since a bare
-- name in a procedure body means the parameter.

CREATE TABLE IF NOT EXISTS AgencyTransactionDetails (
  ATD_TXNID            INT AUTO_INCREMENT PRIMARY KEY,
  ATD_BRN              VARCHAR(50) NOT NULL,      -- the booking (HTL_BookingDetails.HBK_BKINGSEQ; ATD_BKINGSEQ in UpdatePayment)
  ATD_SERVICE          VARCHAR(50),
  ATD_AGENCYID         VARCHAR(20),
  ATD_AGENCYCODE       VARCHAR(20),
  ATD_BRANCHID         VARCHAR(20),
  ATD_BRANCHCODE       VARCHAR(30) NOT NULL DEFAULT '',
  ATD_CURRENCY         VARCHAR(10),
  ATD_AMOUNT           DECIMAL(18,2) NOT NULL DEFAULT 0,
  ATD_HOLDCOMMITSTATUS VARCHAR(20) NOT NULL DEFAULT 'Hold',   -- Hold, Commit, Release, Invoiced
  ATD_STATUS           VARCHAR(50),                          -- the booking's payment status (MakePayment, UpdatePayment)
  ATD_INVOICESTATUS    TINYINT NOT NULL DEFAULT 0,
  ATD_USERID           VARCHAR(50),
  ATD_CREATEDDATE      DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  ATD_MODIFIEDDATE     DATETIME(6) NULL,
  KEY IX_ATD_BRN (ATD_BRN),
  KEY IX_ATD_ACCOUNT (ATD_AGENCYCODE, ATD_BRANCHCODE)
);

-- The amount each branch may spend out of its agency's money, and every change made to it.
CREATE TABLE IF NOT EXISTS BranchFundAllocation (
  BFA_BALANCEID    INT AUTO_INCREMENT PRIMARY KEY,
  BFA_AGENCYID     INT NOT NULL,
  BFA_AGENCYNAME   VARCHAR(200),
  BFA_BRANCHID     INT NOT NULL,
  BFA_BRANCHNAME   VARCHAR(200),
  BFA_AMOUNT       DECIMAL(18,2) NOT NULL DEFAULT 0,
  BFA_CREATEDDATE  DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  BFA_MODIFIEDDATE DATETIME NULL,
  UNIQUE KEY UX_BFA_BRANCH (BFA_AGENCYID, BFA_BRANCHID)
);

CREATE TABLE IF NOT EXISTS BranchFundTransaction (
  BFT_ID           INT AUTO_INCREMENT PRIMARY KEY,
  BFT_BALANCEID    INT NOT NULL,
  BFT_TXNTYPE      VARCHAR(20) NOT NULL,       -- Allocation, Update, Credit, Debit
  BFT_AMOUNT       DECIMAL(18,2) NOT NULL,
  BFT_BALANCEAFTER DECIMAL(18,2) NOT NULL,
  BFT_USERID       VARCHAR(50),
  BFT_REMARKS      VARCHAR(500),
  BFT_CREATEDDATE  DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY IX_BFT_BALANCE (BFT_BALANCEID)
);

CREATE TABLE IF NOT EXISTS ExceptionLogDetails (
  ELD_ID           INT AUTO_INCREMENT PRIMARY KEY,
  ELD_EXSERVICE    VARCHAR(100),
  ELD_EXMGS        TEXT,
  ELD_EXTYP        VARCHAR(200),
  ELD_EXSOURCE     VARCHAR(500),
  ELD_EXSTACKTRACE MEDIUMTEXT,
  ELD_TARGETSITE   VARCHAR(1000),
  ELD_EXAPP        VARCHAR(200),
  ELD_EXPAGE       VARCHAR(200),
  ELD_EXCLASS      VARCHAR(200),
  ELD_EXMETHOD     VARCHAR(200),
  ELD_EXURL        VARCHAR(500),
  ELD_CREATEDDATE  DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP
);

DELIMITER //

-- ===================================================================== account balance helpers

-- The account's open holds (also UpdateAgencyBranchBalance's hold balance in 05_eboss.sql).
DROP FUNCTION IF EXISTS B2B_fnOpenHoldAmount //
CREATE FUNCTION B2B_fnOpenHoldAmount(pAgencyCode VARCHAR(20), pBranchCode VARCHAR(30)) RETURNS DECIMAL(18,2)
READS SQL DATA
BEGIN
  RETURN (SELECT IFNULL(SUM(t.ATD_AMOUNT), 0) FROM AgencyTransactionDetails t
           WHERE t.ATD_AGENCYCODE = pAgencyCode AND t.ATD_BRANCHCODE = IFNULL(pBranchCode, '')
             AND t.ATD_HOLDCOMMITSTATUS IN ('Hold', 'Commit') AND t.ATD_INVOICESTATUS = 0);
END //

-- What the account can still spend: with payment-cycle days its credit counts (with a positive deposit added),
-- without them only the deposit (CheckMyBalance's rule), less the open holds. NULL when eBoss never gave it.
DROP FUNCTION IF EXISTS B2B_fnAvailableBalance //
CREATE FUNCTION B2B_fnAvailableBalance(pAgencyCode VARCHAR(20), pBranchCode VARCHAR(30)) RETURNS DECIMAL(18,2)
READS SQL DATA
BEGIN
  RETURN (SELECT CASE WHEN IFNULL(b.ABB_CYCDAYS, 0) <= 0 THEN b.ABB_AVLBLNC
                      WHEN b.ABB_AVLBLNC > 0 THEN b.ABB_AVLBLNC + IFNULL(b.ABB_CRDBLNC, 0)
                      ELSE IFNULL(b.ABB_CRDBLNC, 0) END
            FROM AgencyBranchBalance b
           WHERE b.ABB_AGNCODE = pAgencyCode AND b.ABB_BRNCODE = IFNULL(pBranchCode, ''))
         - B2B_fnOpenHoldAmount(pAgencyCode, pBranchCode);
END //

-- ===================================================================== holds and booking payments

-- MakeMyPayment, mode Hold: the amount is held on the account for the booking. Holding a booking again while its
-- hold is open changes that hold instead of adding a second one.
DROP PROCEDURE IF EXISTS B2B_InsertLedgerTransaction //
CREATE PROCEDURE B2B_InsertLedgerTransaction(
  IN ATD_BRN VARCHAR(50), IN ATD_SERVICE VARCHAR(50), IN ATD_AGENCYCODE VARCHAR(20), IN ATD_BRANCHCODE VARCHAR(30),
  IN ATD_CURRENCY VARCHAR(10), IN ATD_AMOUNT DECIMAL(18,2), IN ATD_USERID VARCHAR(50))
COMMENT 'SET NOCOUNT ON'
BEGIN
  DECLARE vTxn INT;
  SET vTxn = (SELECT t.ATD_TXNID FROM AgencyTransactionDetails t
               WHERE t.ATD_BRN = ATD_BRN AND t.ATD_HOLDCOMMITSTATUS = 'Hold' AND t.ATD_INVOICESTATUS = 0 LIMIT 1);
  IF vTxn IS NULL THEN
    INSERT INTO AgencyTransactionDetails (ATD_BRN, ATD_SERVICE, ATD_AGENCYID, ATD_AGENCYCODE, ATD_BRANCHID,
        ATD_BRANCHCODE, ATD_CURRENCY, ATD_AMOUNT, ATD_HOLDCOMMITSTATUS, ATD_USERID)
    VALUES (ATD_BRN, ATD_SERVICE,
        (SELECT CAST(a.AgencyID AS CHAR) FROM AgencyMaster a WHERE a.AgencyCode = ATD_AGENCYCODE LIMIT 1),
        ATD_AGENCYCODE,
        (SELECT CAST(b.BranchID AS CHAR) FROM BranchMaster b WHERE b.BranchCode = ATD_BRANCHCODE LIMIT 1),
        IFNULL(ATD_BRANCHCODE, ''), ATD_CURRENCY, ATD_AMOUNT, 'Hold', ATD_USERID);
  ELSE
    UPDATE AgencyTransactionDetails t
       SET t.ATD_SERVICE = ATD_SERVICE, t.ATD_CURRENCY = ATD_CURRENCY, t.ATD_AMOUNT = ATD_AMOUNT,
           t.ATD_USERID = ATD_USERID, t.ATD_MODIFIEDDATE = NOW(6)
     WHERE t.ATD_TXNID = vTxn;
  END IF;
END //

-- MakeMyPayment, modes Commit, Release and Invoiced: the booking's open ledger row moves on. A committed hold
-- stays open until it is invoiced or released; a closed row is left as it is.
DROP PROCEDURE IF EXISTS B2B_UpdateLedgerTransaction //
CREATE PROCEDURE B2B_UpdateLedgerTransaction(IN ATD_BRN VARCHAR(50), IN MODE VARCHAR(20))
COMMENT 'SET NOCOUNT ON'
BEGIN
  UPDATE AgencyTransactionDetails t
     SET t.ATD_HOLDCOMMITSTATUS = MODE,
         t.ATD_INVOICESTATUS = IF(MODE = 'Invoiced', 1, t.ATD_INVOICESTATUS),
         t.ATD_MODIFIEDDATE = NOW(6)
   WHERE t.ATD_BRN = ATD_BRN AND MODE IN ('Commit', 'Release', 'Invoiced')
     AND t.ATD_HOLDCOMMITSTATUS IN ('Hold', 'Commit') AND t.ATD_INVOICESTATUS = 0;
END //

-- MakePayment: records the booking's payment with the given hold/commit status and payment status (updating the
-- booking's open row if it has one) and answers the stored hold/commit status in STATUS.
DROP PROCEDURE IF EXISTS MakePayment //
CREATE PROCEDURE MakePayment(
  IN ATD_BRN VARCHAR(50), IN ATD_SERVICE VARCHAR(50), IN ATD_AGENCYID VARCHAR(20), IN ATD_AGENCYCODE VARCHAR(20),
  IN ATD_BRANCHID VARCHAR(20), IN ATD_CURRENCY VARCHAR(10), IN ATD_AMOUNT DECIMAL(18,2),
  IN ATD_HOLDCOMMITSTATUS VARCHAR(20), IN ATD_STATUS VARCHAR(50), IN ATD_USERID VARCHAR(50))
BEGIN
  DECLARE vTxn INT;
  DECLARE vAgencyCode VARCHAR(20);
  DECLARE vBranchCode VARCHAR(30);
  SET vAgencyCode = IFNULL(NULLIF(TRIM(ATD_AGENCYCODE), ''),
                           (SELECT a.AgencyCode FROM AgencyMaster a WHERE a.AgencyID = ATD_AGENCYID LIMIT 1));
  SET vBranchCode = IFNULL((SELECT IF(b.BalanceType = 1, '', b.BranchCode) FROM BranchMaster b WHERE b.BranchID = ATD_BRANCHID LIMIT 1), '');
  SET vTxn = (SELECT t.ATD_TXNID FROM AgencyTransactionDetails t
               WHERE t.ATD_BRN = ATD_BRN AND t.ATD_HOLDCOMMITSTATUS IN ('Hold', 'Commit') AND t.ATD_INVOICESTATUS = 0 LIMIT 1);
  IF vTxn IS NULL THEN
    INSERT INTO AgencyTransactionDetails (ATD_BRN, ATD_SERVICE, ATD_AGENCYID, ATD_AGENCYCODE, ATD_BRANCHID,
        ATD_BRANCHCODE, ATD_CURRENCY, ATD_AMOUNT, ATD_HOLDCOMMITSTATUS, ATD_STATUS, ATD_USERID)
    VALUES (ATD_BRN, ATD_SERVICE, ATD_AGENCYID, vAgencyCode, ATD_BRANCHID, vBranchCode, ATD_CURRENCY, ATD_AMOUNT,
        IFNULL(NULLIF(TRIM(ATD_HOLDCOMMITSTATUS), ''), 'Hold'), ATD_STATUS, ATD_USERID);
    SET vTxn = LAST_INSERT_ID();
  ELSE
    UPDATE AgencyTransactionDetails t
       SET t.ATD_SERVICE = ATD_SERVICE, t.ATD_AGENCYID = ATD_AGENCYID, t.ATD_AGENCYCODE = vAgencyCode,
           t.ATD_BRANCHID = ATD_BRANCHID, t.ATD_BRANCHCODE = vBranchCode, t.ATD_CURRENCY = ATD_CURRENCY,
           t.ATD_AMOUNT = ATD_AMOUNT, t.ATD_HOLDCOMMITSTATUS = IFNULL(NULLIF(TRIM(ATD_HOLDCOMMITSTATUS), ''), t.ATD_HOLDCOMMITSTATUS),
           t.ATD_STATUS = ATD_STATUS, t.ATD_USERID = ATD_USERID, t.ATD_MODIFIEDDATE = NOW(6)
     WHERE t.ATD_TXNID = vTxn;
  END IF;
  SELECT t.ATD_HOLDCOMMITSTATUS AS STATUS FROM AgencyTransactionDetails t WHERE t.ATD_TXNID = vTxn;
END //

-- UpdatePayment: the booking's payment status and invoice flag; its caller returns the row count. An invoiced
-- payment no longer holds money on the account.
DROP PROCEDURE IF EXISTS UpdatePayment //
CREATE PROCEDURE UpdatePayment(
  IN ATD_BKINGSEQ VARCHAR(50), IN ATD_STATUS VARCHAR(50), IN ATD_AGENCYID VARCHAR(20), IN ATD_BRANCHID VARCHAR(20),
  IN ATD_INVOICESTATUS TINYINT)
BEGIN
  UPDATE AgencyTransactionDetails t
     SET t.ATD_STATUS = ATD_STATUS, t.ATD_INVOICESTATUS = IFNULL(ATD_INVOICESTATUS, t.ATD_INVOICESTATUS),
         t.ATD_MODIFIEDDATE = NOW(6)
   WHERE t.ATD_BRN = ATD_BKINGSEQ AND t.ATD_HOLDCOMMITSTATUS <> 'Release'
     AND (ATD_AGENCYID IS NULL OR ATD_AGENCYID = '' OR t.ATD_AGENCYID = ATD_AGENCYID)
     AND (ATD_BRANCHID IS NULL OR ATD_BRANCHID = '' OR t.ATD_BRANCHID = ATD_BRANCHID);
END //

-- UpdateBookingStatus: the booking takes its payment's status (ATD_STATUS of its latest ledger row, if any) and
-- the remark; the caller returns the row count.
DROP PROCEDURE IF EXISTS HTL_UpdateBookingStatus //
CREATE PROCEDURE HTL_UpdateBookingStatus(IN BRN VARCHAR(50), IN Remark TEXT)
BEGIN
  UPDATE HTL_BookingDetails h
     SET h.HBK_STATUS = IFNULL((SELECT t.ATD_STATUS FROM AgencyTransactionDetails t
                                 WHERE t.ATD_BRN = BRN AND t.ATD_STATUS IS NOT NULL AND t.ATD_STATUS <> ''
                                 ORDER BY t.ATD_TXNID DESC LIMIT 1), h.HBK_STATUS),
         h.HBK_REMARK = Remark, h.HBK_UPDATEDDATE = NOW()
   WHERE h.HBK_BKINGSEQ = BRN;
END //

-- ===================================================================== balance checks

-- CheckBalance (its AgencyID arrives as @BranchID): 1 when the branch can spend Amount, else 0. A branch that
-- uses its agency's account (BalanceType 1) is checked against the agency's account.
DROP PROCEDURE IF EXISTS B2B_BranchBalanceCheck //
CREATE PROCEDURE B2B_BranchBalanceCheck(IN BranchID INT, IN Amount DECIMAL(18,2))
BEGIN
  SELECT IF(IFNULL(B2B_fnAvailableBalance(a.AgencyCode, IF(b.BalanceType = 1, '', b.BranchCode)), 0) >= Amount, 1, 0)
           AS ReturnValue
    FROM (SELECT 1 AS one) x
    LEFT JOIN BranchMaster b ON b.BranchID = BranchID
    LEFT JOIN AgencyMaster a ON a.AgencyID = b.AgencyID;
END //

-- AgencyBalanceCheck: 1 when the agency's own account can spend Amount, else 0.
DROP PROCEDURE IF EXISTS B2B_AgencyBalanceCheck //
CREATE PROCEDURE B2B_AgencyBalanceCheck(IN AgencyID INT, IN Amount DECIMAL(18,2))
BEGIN
  SELECT IF(IFNULL(B2B_fnAvailableBalance(a.AgencyCode, ''), 0) >= Amount, 1, 0) AS ReturnValue
    FROM (SELECT 1 AS one) x
    LEFT JOIN AgencyMaster a ON a.AgencyID = AgencyID;
END //

-- IsBalanceEnabledBranch: a row when the branch has its balance check switched on.
DROP PROCEDURE IF EXISTS IsBalanceEnabledBranch //
CREATE PROCEDURE IsBalanceEnabledBranch(IN BranchCode VARCHAR(30))
BEGIN
  SELECT b.BranchID, b.BranchCode, b.BalanceCheck FROM BranchMaster b
   WHERE b.BranchCode = BranchCode AND LOWER(TRIM(b.BalanceCheck)) IN ('1', 'true', 'yes', 'y');
END //

-- GetAgentBalance: the agency's accounts as eBoss last gave them (with BranchCode, only that account).
DROP PROCEDURE IF EXISTS USP_B2B_AgencyBranchBalance //
CREATE PROCEDURE USP_B2B_AgencyBranchBalance(IN AgencyCode VARCHAR(20), IN BranchCode VARCHAR(30))
BEGIN
  SELECT b.ABB_AGNCODE AS AgencyCode, b.ABB_BRNCODE AS BranchCode, b.ABB_AGNCUR AS Currency,
         b.ABB_AVLBLNC AS DepositBalance, b.ABB_CRDBLNC AS AvailableCreditBalance, b.ABB_CYCDAYS AS PaymentCycleDays,
         B2B_fnOpenHoldAmount(b.ABB_AGNCODE, b.ABB_BRNCODE) AS HoldBalance,
         B2B_fnAvailableBalance(b.ABB_AGNCODE, b.ABB_BRNCODE) AS Balance, b.ABB_UPDATEDATE AS LastUpdate
    FROM AgencyBranchBalance b
   WHERE b.ABB_AGNCODE = AgencyCode AND (BranchCode IS NULL OR BranchCode = '' OR b.ABB_BRNCODE = BranchCode)
   ORDER BY b.ABB_BRNCODE;
END //

-- GetAgencyBalance: the agency's own account.
DROP PROCEDURE IF EXISTS B2B_GetAgencyBalance //
CREATE PROCEDURE B2B_GetAgencyBalance(IN AgencyID INT)
BEGIN
  SELECT a.AgencyID, a.AgencyCode, a.AgencyName, IFNULL(b.ABB_AGNCUR, a.AgencyCurrency) AS Currency,
         IFNULL(b.ABB_AVLBLNC, 0) AS DepositBalance, IFNULL(b.ABB_CRDBLNC, 0) AS AvailableCreditBalance,
         IFNULL(b.ABB_CYCDAYS, 0) AS PaymentCycleDays, B2B_fnOpenHoldAmount(a.AgencyCode, '') AS HoldBalance,
         IFNULL(B2B_fnAvailableBalance(a.AgencyCode, ''), 0) AS Balance,
         a.LowBalanceAmount, a.LowBalanceAlertTo, b.ABB_UPDATEDATE AS LastUpdate
    FROM AgencyMaster a
    LEFT JOIN AgencyBranchBalance b ON b.ABB_AGNCODE = a.AgencyCode AND b.ABB_BRNCODE = ''
   WHERE a.AgencyID = AgencyID;
END //

-- GetBranchBalance (first cell: "CUR amount") and GetBranchBalanceNew (the whole row): the account the branch
-- spends from (its agency's when BalanceType is 1), and its fund allocation. No row before eBoss gave a balance.
DROP PROCEDURE IF EXISTS B2B_GetBranchBalanceByBranchID //
CREATE PROCEDURE B2B_GetBranchBalanceByBranchID(IN BranchID INT)
BEGIN
  SELECT CONCAT(IFNULL(ab.ABB_AGNCUR, br.BranchCurrency), ' ',
                B2B_fnAvailableBalance(ab.ABB_AGNCODE, ab.ABB_BRNCODE)) AS BranchBalance,
         br.BranchID, br.BranchCode, a.AgencyCode, ab.ABB_AGNCUR AS Currency, ab.ABB_AVLBLNC AS DepositBalance,
         ab.ABB_CRDBLNC AS AvailableCreditBalance, ab.ABB_CYCDAYS AS PaymentCycleDays,
         B2B_fnOpenHoldAmount(ab.ABB_AGNCODE, ab.ABB_BRNCODE) AS HoldBalance,
         B2B_fnAvailableBalance(ab.ABB_AGNCODE, ab.ABB_BRNCODE) AS Balance,
         IFNULL(f.BFA_AMOUNT, 0) AS AllocatedFund, br.LowBalanceAmount, ab.ABB_UPDATEDATE AS LastUpdate
    FROM BranchMaster br
    JOIN AgencyMaster a ON a.AgencyID = br.AgencyID
    JOIN AgencyBranchBalance ab ON ab.ABB_AGNCODE = a.AgencyCode
                               AND ab.ABB_BRNCODE = IF(br.BalanceType = 1, '', br.BranchCode)
    LEFT JOIN BranchFundAllocation f ON f.BFA_AGENCYID = br.AgencyID AND f.BFA_BRANCHID = br.BranchID
   WHERE br.BranchID = BranchID;
END //

-- ===================================================================== low balance

-- UpdateLowBalanceDetails sends @BranchCode (a branch's alert amount); UpdateLowBalanceDetailsforbranch sends
-- @AgencyID with @LowBalanceAlertTo (the agency's). Both return the row count.
DROP PROCEDURE IF EXISTS B2B_UpdateLowBalance //
CREATE PROCEDURE B2B_UpdateLowBalance(
  IN BranchCode VARCHAR(30), IN AgencyID VARCHAR(20), IN LowBalanceAmount DECIMAL(18,2),
  IN LowBalanceAlertTo VARCHAR(500), IN ModifiedBy VARCHAR(50))
BEGIN
  IF AgencyID IS NOT NULL AND TRIM(AgencyID) <> '' THEN
    UPDATE AgencyMaster a
       SET a.LowBalanceAmount = LowBalanceAmount, a.LowBalanceAlertTo = LowBalanceAlertTo,
           a.ModifiedBy = ModifiedBy, a.ModifiedDate = NOW()
     WHERE a.AgencyID = AgencyID;
  ELSE
    UPDATE BranchMaster b
       SET b.LowBalanceAmount = LowBalanceAmount, b.LowBalanceAlertTo = IFNULL(LowBalanceAlertTo, b.LowBalanceAlertTo),
           b.ModifiedBy = ModifiedBy, b.ModifiedDate = NOW()
     WHERE b.BranchCode = BranchCode;
  END IF;
END //

-- ===================================================================== fund allocation

-- AgencyBranchFundAllocation: moves TansferAmount (sic) of the agency's money to the branch (added to what it has).
DROP PROCEDURE IF EXISTS SP_AgencyBranchFundAllocation //
CREATE PROCEDURE SP_AgencyBranchFundAllocation(
  IN AgencyId VARCHAR(20), IN AgencyName VARCHAR(200), IN BranchId VARCHAR(20), IN BranchName VARCHAR(200),
  IN TansferAmount DECIMAL(18,2))
BEGIN
  INSERT INTO BranchFundAllocation (BFA_AGENCYID, BFA_AGENCYNAME, BFA_BRANCHID, BFA_BRANCHNAME, BFA_AMOUNT)
  VALUES (AgencyId, AgencyName, BranchId, BranchName, TansferAmount)
  ON DUPLICATE KEY UPDATE BFA_AMOUNT = BFA_AMOUNT + VALUES(BFA_AMOUNT), BFA_AGENCYNAME = VALUES(BFA_AGENCYNAME),
                          BFA_BRANCHNAME = VALUES(BFA_BRANCHNAME), BFA_MODIFIEDDATE = NOW();
  INSERT INTO BranchFundTransaction (BFT_BALANCEID, BFT_TXNTYPE, BFT_AMOUNT, BFT_BALANCEAFTER)
  SELECT f.BFA_BALANCEID, 'Allocation', TansferAmount, f.BFA_AMOUNT FROM BranchFundAllocation f
   WHERE f.BFA_AGENCYID = AgencyId AND f.BFA_BRANCHID = BranchId;
  SELECT f.BFA_BALANCEID AS BalanceID, f.BFA_AMOUNT AS AllocatedAmount FROM BranchFundAllocation f
   WHERE f.BFA_AGENCYID = AgencyId AND f.BFA_BRANCHID = BranchId;
END //

-- AgencyBranchFundUpdate: sets the branch's allocation to TansferAmount.
DROP PROCEDURE IF EXISTS SP_AgencyBranchFundUpdate //
CREATE PROCEDURE SP_AgencyBranchFundUpdate(
  IN AgencyId VARCHAR(20), IN AgencyName VARCHAR(200), IN BranchId VARCHAR(20), IN BranchName VARCHAR(200),
  IN TansferAmount DECIMAL(18,2))
BEGIN
  INSERT INTO BranchFundAllocation (BFA_AGENCYID, BFA_AGENCYNAME, BFA_BRANCHID, BFA_BRANCHNAME, BFA_AMOUNT)
  VALUES (AgencyId, AgencyName, BranchId, BranchName, TansferAmount)
  ON DUPLICATE KEY UPDATE BFA_AMOUNT = VALUES(BFA_AMOUNT), BFA_AGENCYNAME = VALUES(BFA_AGENCYNAME),
                          BFA_BRANCHNAME = VALUES(BFA_BRANCHNAME), BFA_MODIFIEDDATE = NOW();
  INSERT INTO BranchFundTransaction (BFT_BALANCEID, BFT_TXNTYPE, BFT_AMOUNT, BFT_BALANCEAFTER)
  SELECT f.BFA_BALANCEID, 'Update', TansferAmount, f.BFA_AMOUNT FROM BranchFundAllocation f
   WHERE f.BFA_AGENCYID = AgencyId AND f.BFA_BRANCHID = BranchId;
  SELECT f.BFA_BALANCEID AS BalanceID, f.BFA_AMOUNT AS AllocatedAmount FROM BranchFundAllocation f
   WHERE f.BFA_AGENCYID = AgencyId AND f.BFA_BRANCHID = BranchId;
END //

-- GetBranchFundAllocation: every branch of the agency with its allocation (BalanceID NULL: none yet).
DROP PROCEDURE IF EXISTS B2b_BranchList //
CREATE PROCEDURE B2b_BranchList(IN AgencyId VARCHAR(20))
BEGIN
  SELECT f.BFA_BALANCEID AS BalanceID, b.AgencyID, b.BranchID, b.BranchCode, b.BranchName,
         b.BranchCurrency AS Currency, IFNULL(f.BFA_AMOUNT, 0) AS AllocatedAmount,
         IFNULL(f.BFA_MODIFIEDDATE, f.BFA_CREATEDDATE) AS LastUpdate
    FROM BranchMaster b
    LEFT JOIN BranchFundAllocation f ON f.BFA_AGENCYID = b.AgencyID AND f.BFA_BRANCHID = b.BranchID
   WHERE b.AgencyID = AgencyId
   ORDER BY b.BranchID;
END //

-- UpdateFundAllocation: a Credit adds Amount to the allocation (BalanceID, or the agency's branch), a Debit takes
-- it off, never below zero. Answers Status (Success, Insufficient Fund, Invalid Transaction) with the allocation.
DROP PROCEDURE IF EXISTS B2b_UpdateFundAllocation //
CREATE PROCEDURE B2b_UpdateFundAllocation(
  IN BalanceID VARCHAR(20), IN TXNType VARCHAR(20), IN Amount DECIMAL(18,2), IN UserID VARCHAR(50),
  IN Remarks VARCHAR(500), IN BranchId VARCHAR(20), IN AgencyId VARCHAR(20))
BEGIN
  DECLARE vId INT;
  DECLARE vAmount DECIMAL(18,2);
  DECLARE vStatus VARCHAR(30) DEFAULT 'Success';
  SET vId = (SELECT f.BFA_BALANCEID FROM BranchFundAllocation f
              WHERE IF(IFNULL(TRIM(BalanceID), '') <> '', f.BFA_BALANCEID = BalanceID,
                       f.BFA_AGENCYID = AgencyId AND f.BFA_BRANCHID = BranchId));
  SET vAmount = (SELECT f.BFA_AMOUNT FROM BranchFundAllocation f WHERE f.BFA_BALANCEID = vId);
  IF IFNULL(TXNType, '') NOT IN ('Credit', 'Debit') OR IFNULL(Amount, 0) <= 0
     OR (vId IS NULL AND (IFNULL(TRIM(BalanceID), '') <> ''
                          OR NOT EXISTS (SELECT 1 FROM BranchMaster b WHERE b.BranchID = BranchId AND b.AgencyID = AgencyId))) THEN
    SET vStatus = 'Invalid Transaction';
  ELSEIF TXNType = 'Debit' AND IFNULL(vAmount, 0) < Amount THEN
    SET vStatus = 'Insufficient Fund';
  ELSE
    IF vId IS NULL THEN
      INSERT INTO BranchFundAllocation (BFA_AGENCYID, BFA_BRANCHID, BFA_AMOUNT) VALUES (AgencyId, BranchId, 0);
      SET vId = LAST_INSERT_ID();
    END IF;
    UPDATE BranchFundAllocation f
       SET f.BFA_AMOUNT = f.BFA_AMOUNT + IF(TXNType = 'Debit', -Amount, Amount), f.BFA_MODIFIEDDATE = NOW()
     WHERE f.BFA_BALANCEID = vId;
    INSERT INTO BranchFundTransaction (BFT_BALANCEID, BFT_TXNTYPE, BFT_AMOUNT, BFT_BALANCEAFTER, BFT_USERID, BFT_REMARKS)
    SELECT vId, TXNType, Amount, f.BFA_AMOUNT, UserID, Remarks FROM BranchFundAllocation f WHERE f.BFA_BALANCEID = vId;
  END IF;
  SELECT vStatus AS Status, f.BFA_BALANCEID AS BalanceID, f.BFA_AGENCYID AS AgencyID, f.BFA_BRANCHID AS BranchID,
         IFNULL(f.BFA_AMOUNT, 0) AS AllocatedAmount
    FROM (SELECT 1 AS one) x LEFT JOIN BranchFundAllocation f ON f.BFA_BALANCEID = vId;
END //

-- ===================================================================== exception log

-- ErrorLog.InsertExceptionLogging: one row per error caught (its caller ignores the return).
DROP PROCEDURE IF EXISTS B2B_InsertExceptionLogging //
CREATE PROCEDURE B2B_InsertExceptionLogging(
  IN ELD_EXSERVICE VARCHAR(100), IN ELD_EXMGS TEXT, IN ELD_EXTYP VARCHAR(200), IN ELD_EXSOURCE VARCHAR(500),
  IN ELD_EXSTACKTRACE MEDIUMTEXT, IN ELD_TARGETSITE VARCHAR(1000), IN ELD_EXAPP VARCHAR(200), IN ELD_EXPAGE VARCHAR(200),
  IN ELD_EXCLASS VARCHAR(200), IN ELD_EXMETHOD VARCHAR(200), IN ELD_EXURL VARCHAR(500))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO ExceptionLogDetails (ELD_EXSERVICE, ELD_EXMGS, ELD_EXTYP, ELD_EXSOURCE, ELD_EXSTACKTRACE, ELD_TARGETSITE,
      ELD_EXAPP, ELD_EXPAGE, ELD_EXCLASS, ELD_EXMETHOD, ELD_EXURL)
  VALUES (ELD_EXSERVICE, ELD_EXMGS, ELD_EXTYP, ELD_EXSOURCE, ELD_EXSTACKTRACE, ELD_TARGETSITE,
      ELD_EXAPP, ELD_EXPAGE, ELD_EXCLASS, ELD_EXMETHOD, ELD_EXURL);
END //

DELIMITER ;
