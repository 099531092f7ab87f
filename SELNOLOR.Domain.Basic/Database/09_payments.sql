-- 09_payments.sql: payment gateway transactions, payment records (card info, payment and refund logs,
-- ManagePayment/CheckPayment), affiliate deposits with their status and reports, deposit account details
-- and the account book master.
-- Re-runnable: tables IF NOT EXISTS, each procedure dropped before it is created, seed rows INSERT IGNORE.
-- Parameters carry the caller's names, so columns that share a name with a parameter are always qualified.

-- One row per payment gateway attempt: inserted open, then closed by UpdateFailed- or UpdateSuccessPGTransaction.
CREATE TABLE IF NOT EXISTS PGTransactionDetails (
  PMI_PAYINFOSEQ      INT AUTO_INCREMENT PRIMARY KEY,
  PMI_TMID            VARCHAR(50),            -- the booking or deposit the payment is for
  PMI_SERVICE         VARCHAR(50),
  PMI_ACTIONURL       VARCHAR(1000),
  PMI_BILLINGCUR      VARCHAR(10),
  PMI_BILLINGAMOUNT   DECIMAL(18,2),
  PMI_ISREQUESTED     VARCHAR(10),
  PMI_ISAPPROVED      VARCHAR(10),
  PMI_PGSUPPLIER      VARCHAR(100),
  PMI_STATUS          VARCHAR(50),
  PMI_REMARK          VARCHAR(1000),
  PMI_ALIAS           VARCHAR(200),
  PMI_ORDERID         VARCHAR(100),
  PMI_PAYID           VARCHAR(100),
  PMI_CARDTYPE        VARCHAR(50),
  PMI_CARDNO          VARCHAR(50),
  PMI_CUSNAME         VARCHAR(200),
  PMI_EXPMY           VARCHAR(20),
  PMI_BRAND           VARCHAR(50),
  PMI_SHASIGN         VARCHAR(500),
  PMI_NCERRORCARDNO   VARCHAR(200),
  PMI_NCERRORCN       VARCHAR(200),
  PMI_NCERRORCVC      VARCHAR(200),
  PMI_NCERRORED       VARCHAR(200),
  PMI_NCERROR         VARCHAR(500),
  PMI_RESULT          VARCHAR(10),            -- NULL while open, then 'Failed' or 'Success'
  PMI_CREATEDDATE     DATETIME DEFAULT CURRENT_TIMESTAMP,
  PMI_CLOSEDDATE      DATETIME NULL
);

-- Card payment details sent back by the gateway (InsertPaymentInfo).
CREATE TABLE IF NOT EXISTS B2B_PaymentInfo (
  PYI_PAYINFOID   INT AUTO_INCREMENT PRIMARY KEY,
  PYI_EXPYEAR     VARCHAR(10),
  PYI_EXPMONTH    VARCHAR(10),
  PYI_CARDNO      VARCHAR(50),
  PYI_CARDTYPE    VARCHAR(50),
  PYI_TOTAMT      DECIMAL(18,2),
  PYI_PAYMODE     VARCHAR(50),
  PYI_CURRCD      VARCHAR(10),
  PYI_TRNXCTID    VARCHAR(100),               -- order id
  PYI_TRACEID     VARCHAR(50),                -- booking id
  PYI_PAYID       VARCHAR(100),
  PYI_PAYSTAT     VARCHAR(50),
  PYI_ERRORMSG    VARCHAR(1000),
  PYI_USRID       VARCHAR(50),
  PYI_CREATEDDATE DATETIME DEFAULT CURRENT_TIMESTAMP,
  KEY IX_PYI_TRACEID (PYI_TRACEID)
);

-- One row per payment result logged for a booking (InsertPaymentLog).
CREATE TABLE IF NOT EXISTS B2B_PaymentLog (
  PaymentLogID  INT AUTO_INCREMENT PRIMARY KEY,
  BkingSeqID    VARCHAR(50),
  OrderId       VARCHAR(100),
  PayID         VARCHAR(100),
  Comment       VARCHAR(500),
  Amount        DECIMAL(18,2),
  Currency      VARCHAR(10),
  Status        VARCHAR(50),
  ErrorMsg      VARCHAR(1000),
  UserID        VARCHAR(50),
  CreatedDate   DATETIME DEFAULT CURRENT_TIMESTAMP,
  KEY IX_PaymentLog_Bking (BkingSeqID)
);

-- One row per refund result logged for a booking (InsertRefundLog).
CREATE TABLE IF NOT EXISTS B2B_RefundLog (
  RefundLogID   INT AUTO_INCREMENT PRIMARY KEY,
  BookingId     VARCHAR(50),
  OrderID       VARCHAR(100),
  PayId         VARCHAR(100),
  Comment       VARCHAR(500),
  ErrorCode     VARCHAR(50),
  ErrorMsg      VARCHAR(1000),
  RefundStatus  VARCHAR(50),
  Operation     VARCHAR(50),
  UserID        VARCHAR(50),
  CreatedDate   DATETIME DEFAULT CURRENT_TIMESTAMP,
  KEY IX_RefundLog_Booking (BookingId)
);

-- Payments kept through ManagePayment (keyed by the caller's Guid) and looked up by CheckPayment.
CREATE TABLE IF NOT EXISTS B2B_ManagePayment (
  PayId               VARCHAR(36) PRIMARY KEY,
  OrderId             VARCHAR(100),
  PaymentId           VARCHAR(100),
  BookingId           VARCHAR(50),
  Product             VARCHAR(50),
  PGCode              VARCHAR(50),
  Currency            VARCHAR(10),
  Amount              DECIMAL(18,2),
  PaymentStatus       VARCHAR(50),
  PaymentStatusCode   VARCHAR(50),
  PgResponseMessage   VARCHAR(1000),
  PaymentMethod       VARCHAR(50),
  AuthenticationRefNo VARCHAR(100),
  CreatedBy           INT,
  CreatedDate         DATETIME DEFAULT CURRENT_TIMESTAMP,
  ModifiedDate        DATETIME NULL,
  KEY IX_ManagePayment_Order (OrderId),
  KEY IX_ManagePayment_Booking (BookingId)
);

-- Affiliate deposits: by payment gateway (InsertAffiliateDeposit, then AffiliateTransectionStatus) or by bank
-- (InsertBankDeposit). AD_TMID is the deposit's id the callers see (the DPID).
CREATE TABLE IF NOT EXISTS B2B_AffiliateDeposit (
  AD_DEPOSITSEQ        INT AUTO_INCREMENT PRIMARY KEY,
  AD_TMID              VARCHAR(20),
  AD_AGNCODE           VARCHAR(20),
  AD_BRNCODE           VARCHAR(20),
  AD_AGNNAME           VARCHAR(200),          -- as the status update names the agency
  AD_DEPOSITTYPEID     VARCHAR(20),
  AD_CURRENCY          VARCHAR(10),
  AD_AMOUNT            DECIMAL(18,2) NOT NULL,
  AD_BANKCHARGES       VARCHAR(50),
  AD_BANKCHARGESVALUE  DECIMAL(18,2),
  AD_PGCHARGES         VARCHAR(50),
  AD_PGCHARGESVAL      DECIMAL(18,2),
  AD_TOTALAMOUNT       DECIMAL(18,2),
  AD_BANKNAME          VARCHAR(200),
  AD_APPROVALTYPE      VARCHAR(50),
  AD_ISAPPROVED        VARCHAR(50),           -- approval status
  AD_STATUS            VARCHAR(50),           -- payment status
  AD_EBOSSSTATUS       VARCHAR(50),
  AD_RECIEPTNO         VARCHAR(100),
  AD_ORDERID           VARCHAR(100),
  AD_PGSUPPLIER        VARCHAR(100),
  AD_PGCURRENCY        VARCHAR(10),
  AD_PGAMOUNT          DECIMAL(18,2),
  AD_PGDATE            VARCHAR(50),
  AD_REMARKS           VARCHAR(1000),
  AD_PGREMARKS         VARCHAR(1000),
  AD_CREATEDBY         VARCHAR(50),
  AD_CREATEDDATE       DATETIME DEFAULT CURRENT_TIMESTAMP,
  AD_UPDATEDDATE       DATETIME NULL,
  UNIQUE KEY UX_AD_TMID (AD_TMID),
  KEY IX_AD_AGNCODE (AD_AGNCODE)
);

-- Deposits an agency reports into the company's accounts (InsertDepositAccountDetails).
CREATE TABLE IF NOT EXISTS B2B_DepositAccountDetails (
  DepositID        INT AUTO_INCREMENT PRIMARY KEY,
  AgencyID         VARCHAR(20),
  AgencyCode       VARCHAR(20),
  BranchID         VARCHAR(20),
  BranchCode       VARCHAR(20),
  DepositType      INT,
  Currency         VARCHAR(10),
  TransactionID    VARCHAR(100),
  TransactionDate  VARCHAR(30),
  AccountNumber    VARCHAR(50),
  DepositedTo      VARCHAR(200),
  BankName         VARCHAR(200),
  BranchName       VARCHAR(200),
  ChequeNumber     VARCHAR(50),
  ChequeDate       VARCHAR(30),
  DepositedAmount  DECIMAL(18,2) NOT NULL,
  MobileNumber     VARCHAR(50),
  Status           VARCHAR(20) NOT NULL DEFAULT 'Pending',
  Remarks          VARCHAR(1000),
  CreatedBy        VARCHAR(50),
  CreatedDate      DATETIME DEFAULT CURRENT_TIMESTAMP
);

-- The company's bank accounts per country, where agencies deposit (master data, read only here).
CREATE TABLE IF NOT EXISTS B2B_AccountBookMaster (
  ABM_ACCOUNTBOOKID  INT PRIMARY KEY,
  ABM_COUNTRYCODE    VARCHAR(10) NOT NULL,
  ABM_BANKNAME       VARCHAR(200),
  ABM_ACCOUNTNAME    VARCHAR(200),
  ABM_ACCOUNTNUMBER  VARCHAR(50),
  ABM_BRANCHNAME     VARCHAR(200),
  ABM_SWIFTCODE      VARCHAR(20),
  ABM_IBAN           VARCHAR(50),
  ABM_CURRENCY       VARCHAR(10),
  ABM_ISACTIVE       TINYINT NOT NULL DEFAULT 1
);

INSERT IGNORE INTO B2B_AccountBookMaster
  (ABM_ACCOUNTBOOKID, ABM_COUNTRYCODE, ABM_BANKNAME, ABM_ACCOUNTNAME, ABM_ACCOUNTNUMBER, ABM_BRANCHNAME,
   ABM_SWIFTCODE, ABM_IBAN, ABM_CURRENCY, ABM_ISACTIVE)
VALUES
  (1, 'AE', 'Emirates Bank', 'B2B Travel LLC', '1012345678901', 'Deira', 'EBILAEAD', 'AE070331234567890123456', 'AED', 1),
  (2, 'AE', 'First Gulf Bank', 'B2B Travel LLC', '2098765432101', 'Bur Dubai', 'NBADAEAA', 'AE460260001015333439101', 'USD', 1),
  (3, 'IN', 'State Bank', 'B2B Travel Pvt Ltd', '30012345678', 'Mumbai Fort', 'SBININBB', NULL, 'INR', 1);

DELIMITER //

-- ===================================================================== payment gateway

-- InsertPGTransaction: opens an attempt; the caller reads PMI_PAYINFOSEQ from the single row.
DROP PROCEDURE IF EXISTS InsertPGTransaction //
CREATE PROCEDURE InsertPGTransaction(
  IN PMI_TMID VARCHAR(50), IN PMI_SERVICE VARCHAR(50), IN PMI_ACTIONURL VARCHAR(1000), IN PMI_BILLINGCUR VARCHAR(10),
  IN PMI_BILLINGAMOUNT DECIMAL(18,2), IN PMI_ISREQUESTED VARCHAR(10), IN PMI_ISAPPROVED VARCHAR(10),
  IN PMI_PGSUPPLIER VARCHAR(100), IN PMI_STATUS VARCHAR(50), IN PMI_REMARK VARCHAR(1000))
BEGIN
  INSERT INTO PGTransactionDetails (PMI_TMID, PMI_SERVICE, PMI_ACTIONURL, PMI_BILLINGCUR, PMI_BILLINGAMOUNT,
      PMI_ISREQUESTED, PMI_ISAPPROVED, PMI_PGSUPPLIER, PMI_STATUS, PMI_REMARK, PMI_CREATEDDATE)
  VALUES (PMI_TMID, PMI_SERVICE, PMI_ACTIONURL, PMI_BILLINGCUR, PMI_BILLINGAMOUNT,
      PMI_ISREQUESTED, PMI_ISAPPROVED, PMI_PGSUPPLIER, PMI_STATUS, PMI_REMARK, NOW());
  SELECT LAST_INSERT_ID() AS PMI_PAYINFOSEQ;
END //

-- UpdateFailedPGTransaction: closes an open attempt as failed; the caller returns the rows changed
-- (1, or 0 when the attempt is unknown or already closed).
DROP PROCEDURE IF EXISTS UpdateFailedPGTransaction //
CREATE PROCEDURE UpdateFailedPGTransaction(
  IN PMI_PAYINFOSEQ INT, IN PMI_CARDTYPE VARCHAR(50), IN PMI_CARDNO VARCHAR(50), IN PMI_CUSNAME VARCHAR(200),
  IN PMI_EXPMY VARCHAR(20), IN PMI_BRAND VARCHAR(50), IN PMI_SHASIGN VARCHAR(500), IN PMI_ACTIONURL VARCHAR(1000),
  IN PMI_NCERRORCARDNO VARCHAR(200), IN PMI_NCERRORCN VARCHAR(200), IN PMI_NCERRORCVC VARCHAR(200),
  IN PMI_NCERRORED VARCHAR(200), IN PMI_NCERROR VARCHAR(500), IN PMI_REMARK VARCHAR(1000), IN PMI_STATUS VARCHAR(50))
BEGIN
  UPDATE PGTransactionDetails t
     SET t.PMI_CARDTYPE = PMI_CARDTYPE, t.PMI_CARDNO = PMI_CARDNO, t.PMI_CUSNAME = PMI_CUSNAME,
         t.PMI_EXPMY = PMI_EXPMY, t.PMI_BRAND = PMI_BRAND, t.PMI_SHASIGN = PMI_SHASIGN, t.PMI_ACTIONURL = PMI_ACTIONURL,
         t.PMI_NCERRORCARDNO = PMI_NCERRORCARDNO, t.PMI_NCERRORCN = PMI_NCERRORCN, t.PMI_NCERRORCVC = PMI_NCERRORCVC,
         t.PMI_NCERRORED = PMI_NCERRORED, t.PMI_NCERROR = PMI_NCERROR, t.PMI_REMARK = PMI_REMARK,
         t.PMI_STATUS = PMI_STATUS, t.PMI_RESULT = 'Failed', t.PMI_CLOSEDDATE = NOW()
   WHERE t.PMI_PAYINFOSEQ = PMI_PAYINFOSEQ AND t.PMI_RESULT IS NULL;
END //

-- UpdateSuccessPGTransaction: closes an open attempt as paid, with the gateway's alias, order and pay ids.
DROP PROCEDURE IF EXISTS UpdateSuccessPGTransaction //
CREATE PROCEDURE UpdateSuccessPGTransaction(
  IN PMI_PAYINFOSEQ INT, IN PMI_ALIAS VARCHAR(200), IN PMI_ORDERID VARCHAR(100), IN PMI_PAYID VARCHAR(100),
  IN PMI_CARDTYPE VARCHAR(50), IN PMI_CARDNO VARCHAR(50), IN PMI_CUSNAME VARCHAR(200),
  IN PMI_EXPMY VARCHAR(20), IN PMI_BRAND VARCHAR(50), IN PMI_SHASIGN VARCHAR(500), IN PMI_ACTIONURL VARCHAR(1000),
  IN PMI_NCERRORCARDNO VARCHAR(200), IN PMI_NCERRORCN VARCHAR(200), IN PMI_NCERRORCVC VARCHAR(200),
  IN PMI_NCERRORED VARCHAR(200), IN PMI_NCERROR VARCHAR(500), IN PMI_REMARK VARCHAR(1000), IN PMI_STATUS VARCHAR(50))
BEGIN
  UPDATE PGTransactionDetails t
     SET t.PMI_ALIAS = PMI_ALIAS, t.PMI_ORDERID = PMI_ORDERID, t.PMI_PAYID = PMI_PAYID,
         t.PMI_CARDTYPE = PMI_CARDTYPE, t.PMI_CARDNO = PMI_CARDNO, t.PMI_CUSNAME = PMI_CUSNAME,
         t.PMI_EXPMY = PMI_EXPMY, t.PMI_BRAND = PMI_BRAND, t.PMI_SHASIGN = PMI_SHASIGN, t.PMI_ACTIONURL = PMI_ACTIONURL,
         t.PMI_NCERRORCARDNO = PMI_NCERRORCARDNO, t.PMI_NCERRORCN = PMI_NCERRORCN, t.PMI_NCERRORCVC = PMI_NCERRORCVC,
         t.PMI_NCERRORED = PMI_NCERRORED, t.PMI_NCERROR = PMI_NCERROR, t.PMI_REMARK = PMI_REMARK,
         t.PMI_STATUS = PMI_STATUS, t.PMI_RESULT = 'Success', t.PMI_CLOSEDDATE = NOW()
   WHERE t.PMI_PAYINFOSEQ = PMI_PAYINFOSEQ AND t.PMI_RESULT IS NULL;
END //

-- ===================================================================== payment records

-- InsertPaymentInfo: one row; the caller reports success only on a count of exactly 1 (no NOCOUNT).
DROP PROCEDURE IF EXISTS PaymentInfo_InsertDetails //
CREATE PROCEDURE PaymentInfo_InsertDetails(
  IN PYI_EXPYEAR VARCHAR(10), IN PYI_EXPMONTH VARCHAR(10), IN PYI_CARDNO VARCHAR(50), IN PYI_CARDTYPE VARCHAR(50),
  IN PYI_TOTAMT DECIMAL(18,2), IN PYI_PAYMODE VARCHAR(50), IN PYI_CURRCD VARCHAR(10), IN PYI_TRNXCTID VARCHAR(100),
  IN PYI_TRACEID VARCHAR(50), IN PYI_PAYID VARCHAR(100), IN PYI_PAYSTAT VARCHAR(50), IN PYI_ERRORMSG VARCHAR(1000),
  IN PYI_USRID VARCHAR(50))
BEGIN
  INSERT INTO B2B_PaymentInfo (PYI_EXPYEAR, PYI_EXPMONTH, PYI_CARDNO, PYI_CARDTYPE, PYI_TOTAMT, PYI_PAYMODE,
      PYI_CURRCD, PYI_TRNXCTID, PYI_TRACEID, PYI_PAYID, PYI_PAYSTAT, PYI_ERRORMSG, PYI_USRID, PYI_CREATEDDATE)
  VALUES (PYI_EXPYEAR, PYI_EXPMONTH, PYI_CARDNO, PYI_CARDTYPE, PYI_TOTAMT, PYI_PAYMODE,
      PYI_CURRCD, PYI_TRNXCTID, PYI_TRACEID, PYI_PAYID, PYI_PAYSTAT, PYI_ERRORMSG, PYI_USRID, NOW());
END //

-- InsertPaymentLog: one row; success is a count of exactly 1 (no NOCOUNT).
DROP PROCEDURE IF EXISTS B2B_InsertPaymentLog //
CREATE PROCEDURE B2B_InsertPaymentLog(
  IN BkingSeqID VARCHAR(50), IN OrderId VARCHAR(100), IN PayID VARCHAR(100), IN Comment VARCHAR(500),
  IN Amount DECIMAL(18,2), IN Currency VARCHAR(10), IN Status VARCHAR(50), IN ErrorMsg VARCHAR(1000),
  IN UserID VARCHAR(50))
BEGIN
  INSERT INTO B2B_PaymentLog (BkingSeqID, OrderId, PayID, Comment, Amount, Currency, Status, ErrorMsg, UserID, CreatedDate)
  VALUES (BkingSeqID, OrderId, PayID, Comment, Amount, Currency, Status, ErrorMsg, UserID, NOW());
END //

-- InsertRefundLog: one row; success is a count of exactly 1 (no NOCOUNT).
DROP PROCEDURE IF EXISTS B2B_InsertRefund //
CREATE PROCEDURE B2B_InsertRefund(
  IN OrderID VARCHAR(100), IN PayId VARCHAR(100), IN Comment VARCHAR(500), IN ErrorCode VARCHAR(50),
  IN ErrorMsg VARCHAR(1000), IN RefundStatus VARCHAR(50), IN Operation VARCHAR(50), IN BookingId VARCHAR(50),
  IN UserID VARCHAR(50))
BEGIN
  INSERT INTO B2B_RefundLog (BookingId, OrderID, PayId, Comment, ErrorCode, ErrorMsg, RefundStatus, Operation, UserID, CreatedDate)
  VALUES (BookingId, OrderID, PayId, Comment, ErrorCode, ErrorMsg, RefundStatus, Operation, UserID, NOW());
END //

-- GetPaymentDetails: a booking's payment logs, card payment info and refunds (three tables, oldest first).
-- A Comment given narrows the payment and refund logs to that comment.
DROP PROCEDURE IF EXISTS B2B_GetPaymentDetails //
CREATE PROCEDURE B2B_GetPaymentDetails(IN BkingId VARCHAR(50), IN Comment VARCHAR(500))
BEGIN
  SELECT l.PaymentLogID, l.BkingSeqID, l.OrderId, l.PayID, l.Comment, l.Amount, l.Currency, l.Status,
         l.ErrorMsg, l.UserID, l.CreatedDate
    FROM B2B_PaymentLog l
   WHERE l.BkingSeqID = BkingId AND (Comment IS NULL OR Comment = '' OR l.Comment = Comment)
   ORDER BY l.PaymentLogID;
  SELECT p.PYI_PAYINFOID, p.PYI_TRACEID, p.PYI_TRNXCTID, p.PYI_PAYID, p.PYI_CARDTYPE, p.PYI_CARDNO,
         p.PYI_EXPMONTH, p.PYI_EXPYEAR, p.PYI_TOTAMT, p.PYI_CURRCD, p.PYI_PAYMODE, p.PYI_PAYSTAT,
         p.PYI_ERRORMSG, p.PYI_USRID, p.PYI_CREATEDDATE
    FROM B2B_PaymentInfo p
   WHERE p.PYI_TRACEID = BkingId
   ORDER BY p.PYI_PAYINFOID;
  SELECT r.RefundLogID, r.BookingId, r.OrderID, r.PayId, r.Comment, r.ErrorCode, r.ErrorMsg, r.RefundStatus,
         r.Operation, r.UserID, r.CreatedDate
    FROM B2B_RefundLog r
   WHERE r.BookingId = BkingId AND (Comment IS NULL OR Comment = '' OR r.Comment = Comment)
   ORDER BY r.RefundLogID;
END //

-- ManagePayment: stores the payment, or updates the one with the same PayId; the caller wants -1.
-- ResponseMessage is sent (always "") and not used; the gateway's message comes as PgResponseMessage.
DROP PROCEDURE IF EXISTS Sp_ManagePayment //
CREATE PROCEDURE Sp_ManagePayment(
  IN PayId VARCHAR(36), IN OrderId VARCHAR(100), IN PaymentId VARCHAR(100), IN BookingId VARCHAR(50),
  IN Product VARCHAR(50), IN PGCode VARCHAR(50), IN Currency VARCHAR(10), IN Amount DECIMAL(18,2),
  IN PaymentStatusCode VARCHAR(50), IN PgResponseMessage VARCHAR(1000), IN PaymentMethod VARCHAR(50),
  IN AuthenticationRefNo VARCHAR(100), IN CreatedBy INT, IN PaymentStatus VARCHAR(50), IN ResponseMessage VARCHAR(1000))
COMMENT 'SET NOCOUNT ON'
BEGIN
  IF EXISTS (SELECT 1 FROM B2B_ManagePayment m WHERE m.PayId = PayId) THEN
    UPDATE B2B_ManagePayment m
       SET m.OrderId = OrderId, m.PaymentId = PaymentId, m.BookingId = BookingId, m.Product = Product,
           m.PGCode = PGCode, m.Currency = Currency, m.Amount = Amount, m.PaymentStatus = PaymentStatus,
           m.PaymentStatusCode = PaymentStatusCode, m.PgResponseMessage = PgResponseMessage,
           m.PaymentMethod = PaymentMethod, m.AuthenticationRefNo = AuthenticationRefNo, m.ModifiedDate = NOW()
     WHERE m.PayId = PayId;
  ELSE
    INSERT INTO B2B_ManagePayment (PayId, OrderId, PaymentId, BookingId, Product, PGCode, Currency, Amount,
        PaymentStatus, PaymentStatusCode, PgResponseMessage, PaymentMethod, AuthenticationRefNo, CreatedBy, CreatedDate)
    VALUES (PayId, OrderId, PaymentId, BookingId, Product, PGCode, Currency, Amount,
        PaymentStatus, PaymentStatusCode, PgResponseMessage, PaymentMethod, AuthenticationRefNo, CreatedBy, NOW());
  END IF;
END //

-- CheckPayment: the stored payments matching the order, payment and booking ids given (an empty one matches any).
DROP PROCEDURE IF EXISTS Sp_CheckPayment //
CREATE PROCEDURE Sp_CheckPayment(IN OrderId VARCHAR(100), IN PaymentId VARCHAR(100), IN BookingId VARCHAR(50))
BEGIN
  SELECT m.PayId, m.OrderId, m.PaymentId, m.BookingId, m.Product, m.PGCode, m.Currency, m.Amount,
         m.PaymentStatus, m.PaymentStatusCode, m.PgResponseMessage AS ResponseMessage, m.PaymentMethod,
         m.AuthenticationRefNo, m.CreatedBy, m.CreatedDate, m.ModifiedDate
    FROM B2B_ManagePayment m
   WHERE (OrderId IS NULL OR OrderId = '' OR m.OrderId = OrderId)
     AND (PaymentId IS NULL OR PaymentId = '' OR m.PaymentId = PaymentId)
     AND (BookingId IS NULL OR BookingId = '' OR m.BookingId = BookingId)
   ORDER BY m.CreatedDate, m.PayId;
END //

-- ===================================================================== deposits and affiliate transactions

-- InsertAffiliateDeposit: a new deposit; the caller reads its id from column TMID of the single row.
DROP PROCEDURE IF EXISTS InsertAffiliateDeposit //
CREATE PROCEDURE InsertAffiliateDeposit(
  IN AD_AGNCODE VARCHAR(20), IN AD_BRNCODE VARCHAR(20), IN AD_DEPOSITTYPEID VARCHAR(20), IN AD_CURRENCY VARCHAR(10),
  IN AD_AMOUNT DECIMAL(18,2), IN AD_BANKCHARGES VARCHAR(50), IN AD_BANKCHARGESVALUE VARCHAR(30),
  IN AD_PGCHARGES VARCHAR(50), IN AD_PGCHARGESVAL VARCHAR(30), IN AD_TOTALAMOUNT VARCHAR(30),
  IN AD_APPROVALTYPE VARCHAR(50), IN AD_ISAPPROVED VARCHAR(50), IN AD_STATUS VARCHAR(50), IN AD_EBOSSSTATUS VARCHAR(50),
  IN AD_RECIEPTNO VARCHAR(100), IN AD_CREATEDBY VARCHAR(50), IN AD_REMARKS VARCHAR(1000))
BEGIN
  DECLARE newSeq INT;
  INSERT INTO B2B_AffiliateDeposit (AD_AGNCODE, AD_BRNCODE, AD_DEPOSITTYPEID, AD_CURRENCY, AD_AMOUNT,
      AD_BANKCHARGES, AD_BANKCHARGESVALUE, AD_PGCHARGES, AD_PGCHARGESVAL, AD_TOTALAMOUNT,
      AD_APPROVALTYPE, AD_ISAPPROVED, AD_STATUS, AD_EBOSSSTATUS, AD_RECIEPTNO, AD_CREATEDBY, AD_REMARKS, AD_CREATEDDATE)
  VALUES (AD_AGNCODE, AD_BRNCODE, AD_DEPOSITTYPEID, AD_CURRENCY, AD_AMOUNT,
      AD_BANKCHARGES, NULLIF(AD_BANKCHARGESVALUE, ''), AD_PGCHARGES, NULLIF(AD_PGCHARGESVAL, ''),
      IFNULL(NULLIF(AD_TOTALAMOUNT, ''), AD_AMOUNT),
      AD_APPROVALTYPE, AD_ISAPPROVED, AD_STATUS, AD_EBOSSSTATUS, AD_RECIEPTNO, AD_CREATEDBY, AD_REMARKS, NOW());
  SET newSeq = LAST_INSERT_ID();
  UPDATE B2B_AffiliateDeposit d SET d.AD_TMID = CONCAT('DP', LPAD(newSeq, 8, '0')) WHERE d.AD_DEPOSITSEQ = newSeq;
  SELECT d.AD_TMID AS TMID, d.AD_DEPOSITSEQ FROM B2B_AffiliateDeposit d WHERE d.AD_DEPOSITSEQ = newSeq;
END //

-- AffiliateTransectionStatus: records the gateway's answer on the deposit DPID (its TMID) and its approval status.
-- UPDATECHECK is 1 when the deposit was found and updated, 0 when there is no such deposit.
DROP PROCEDURE IF EXISTS sp_AffiliateTransectionStatus //
CREATE PROCEDURE sp_AffiliateTransectionStatus(
  IN AgencyName VARCHAR(200), IN DPID VARCHAR(20), IN vCurrency VARCHAR(10), IN vAMOUNT VARCHAR(30),
  IN vPGSupplier VARCHAR(100), IN vCreateDate VARCHAR(50), IN vStatus VARCHAR(50), IN vORDERID VARCHAR(100),
  IN vRemarks VARCHAR(1000), IN ApprovalStatus VARCHAR(50))
BEGIN
  DECLARE found INT;
  SELECT COUNT(*) INTO found FROM B2B_AffiliateDeposit d WHERE d.AD_TMID = DPID;
  UPDATE B2B_AffiliateDeposit d
     SET d.AD_AGNNAME = IFNULL(NULLIF(AgencyName, ''), d.AD_AGNNAME), d.AD_PGCURRENCY = vCurrency,
         d.AD_PGAMOUNT = NULLIF(vAMOUNT, ''), d.AD_PGSUPPLIER = vPGSupplier, d.AD_PGDATE = vCreateDate,
         d.AD_STATUS = vStatus, d.AD_ORDERID = vORDERID, d.AD_PGREMARKS = vRemarks,
         d.AD_ISAPPROVED = ApprovalStatus, d.AD_UPDATEDDATE = NOW()
   WHERE d.AD_TMID = DPID;
  SELECT found AS UPDATECHECK;
END //

-- InsertBankDeposit: a deposit paid into the bank. DPID naming an existing deposit (its TMID) updates that
-- deposit's bank, status and approval (UPDATECHECK 2); otherwise DPID is the deposit type of a new one (UPDATECHECK 1).
-- DP_CreateDate carries who created it (the caller fills it from AD_CREATEDBY).
DROP PROCEDURE IF EXISTS SP_InsertUpdateAffiliateBankDeposit //
CREATE PROCEDURE SP_InsertUpdateAffiliateBankDeposit(
  IN Bank_DP_AgencyName VARCHAR(20), IN Bank_DP_DPID VARCHAR(20), IN Bank_DP_Currency VARCHAR(10),
  IN Bank_DP_Amount DECIMAL(18,2), IN Bank_Name VARCHAR(200), IN Bank_DP_Status VARCHAR(50),
  IN Bank_DP_ApprovalStatus VARCHAR(50), IN DP_CreateDate VARCHAR(50))
BEGIN
  DECLARE newSeq INT;
  IF EXISTS (SELECT 1 FROM B2B_AffiliateDeposit d WHERE d.AD_TMID = Bank_DP_DPID) THEN
    UPDATE B2B_AffiliateDeposit d
       SET d.AD_BANKNAME = Bank_Name, d.AD_APPROVALTYPE = Bank_DP_Status, d.AD_ISAPPROVED = Bank_DP_ApprovalStatus,
           d.AD_UPDATEDDATE = NOW()
     WHERE d.AD_TMID = Bank_DP_DPID;
    SELECT 2 AS UPDATECHECK;
  ELSE
    INSERT INTO B2B_AffiliateDeposit (AD_AGNCODE, AD_DEPOSITTYPEID, AD_CURRENCY, AD_AMOUNT, AD_TOTALAMOUNT,
        AD_BANKNAME, AD_APPROVALTYPE, AD_ISAPPROVED, AD_CREATEDBY, AD_CREATEDDATE)
    VALUES (Bank_DP_AgencyName, Bank_DP_DPID, Bank_DP_Currency, Bank_DP_Amount, Bank_DP_Amount,
        Bank_Name, Bank_DP_Status, Bank_DP_ApprovalStatus, DP_CreateDate, NOW());
    SET newSeq = LAST_INSERT_ID();
    UPDATE B2B_AffiliateDeposit d SET d.AD_TMID = CONCAT('DP', LPAD(newSeq, 8, '0')) WHERE d.AD_DEPOSITSEQ = newSeq;
    SELECT 1 AS UPDATECHECK;
  END IF;
END //

-- GetAffiliateDepositDetails: one deposit, by its sequence number or its TMID.
DROP PROCEDURE IF EXISTS GetAffiliateDepositDetails //
CREATE PROCEDURE GetAffiliateDepositDetails(IN AD_DEPOSITSEQ VARCHAR(20))
BEGIN
  SELECT d.*, IFNULL(a.AgencyName, d.AD_AGNNAME) AS AgencyName
    FROM B2B_AffiliateDeposit d
    LEFT JOIN AgencyMaster a ON a.AgencyCode = d.AD_AGNCODE
   WHERE CAST(d.AD_DEPOSITSEQ AS CHAR) = AD_DEPOSITSEQ OR d.AD_TMID = AD_DEPOSITSEQ;
END //

-- GetAffiliateDepositReport: an agency's deposits, newest first (all agencies when no code is given).
DROP PROCEDURE IF EXISTS B2B_GetAffiliatePaymentReport //
CREATE PROCEDURE B2B_GetAffiliatePaymentReport(IN AGNCODE VARCHAR(20))
BEGIN
  SELECT d.*, IFNULL(a.AgencyName, d.AD_AGNNAME) AS AgencyName
    FROM B2B_AffiliateDeposit d
    LEFT JOIN AgencyMaster a ON a.AgencyCode = d.AD_AGNCODE
   WHERE (AGNCODE IS NULL OR AGNCODE = '' OR d.AD_AGNCODE = AGNCODE)
   ORDER BY d.AD_DEPOSITSEQ DESC;
END //

-- GetAffiliateTransactionReport: deposits with their gateway results, each filter applied when given.
-- AgencyName matches part of the agency's name or of the name the status update gave; FrmDate/ToDate
-- (yyyy-mm-dd or dd/mm/yyyy, a time part ignored) bound the creation day.
DROP PROCEDURE IF EXISTS SP_B2B_GetAffiliatePaymentReport //
CREATE PROCEDURE SP_B2B_GetAffiliatePaymentReport(
  IN AGNCODE VARCHAR(20), IN DPID VARCHAR(20), IN OrderId VARCHAR(100), IN AgencyName VARCHAR(200),
  IN PGStatus VARCHAR(50), IN ApprovalStatus VARCHAR(50), IN FrmDate VARCHAR(30), IN ToDate VARCHAR(30))
BEGIN
  DECLARE fromDay DATE DEFAULT CASE
    WHEN FrmDate REGEXP '^[0-9]{4}-[0-9]{1,2}-[0-9]{1,2}' THEN STR_TO_DATE(SUBSTRING_INDEX(FrmDate, ' ', 1), '%Y-%m-%d')
    WHEN FrmDate REGEXP '^[0-9]{1,2}/[0-9]{1,2}/[0-9]{4}' THEN STR_TO_DATE(SUBSTRING_INDEX(FrmDate, ' ', 1), '%d/%m/%Y') END;
  DECLARE toDay DATE DEFAULT CASE
    WHEN ToDate REGEXP '^[0-9]{4}-[0-9]{1,2}-[0-9]{1,2}' THEN STR_TO_DATE(SUBSTRING_INDEX(ToDate, ' ', 1), '%Y-%m-%d')
    WHEN ToDate REGEXP '^[0-9]{1,2}/[0-9]{1,2}/[0-9]{4}' THEN STR_TO_DATE(SUBSTRING_INDEX(ToDate, ' ', 1), '%d/%m/%Y') END;
  SELECT d.AD_DEPOSITSEQ AS DepositSeq, d.AD_TMID AS DPID, d.AD_AGNCODE AS AgencyCode,
         IFNULL(a.AgencyName, d.AD_AGNNAME) AS AgencyName, d.AD_BRNCODE AS BranchCode,
         d.AD_DEPOSITTYPEID AS DepositTypeID, d.AD_CURRENCY AS Currency, d.AD_AMOUNT AS Amount,
         d.AD_BANKCHARGESVALUE AS BankCharges, d.AD_PGCHARGESVAL AS PGCharges, d.AD_TOTALAMOUNT AS TotalAmount,
         d.AD_BANKNAME AS BankName, d.AD_ORDERID AS OrderId, d.AD_PGSUPPLIER AS PGSupplier,
         d.AD_PGCURRENCY AS PGCurrency, d.AD_PGAMOUNT AS PGAmount, d.AD_PGDATE AS PGDate,
         d.AD_STATUS AS PGStatus, d.AD_ISAPPROVED AS ApprovalStatus, d.AD_APPROVALTYPE AS ApprovalType,
         d.AD_EBOSSSTATUS AS EbossStatus, d.AD_RECIEPTNO AS ReceiptNo, d.AD_REMARKS AS Remarks,
         d.AD_PGREMARKS AS PGRemarks, d.AD_CREATEDBY AS CreatedBy, d.AD_CREATEDDATE AS CreatedDate,
         d.AD_UPDATEDDATE AS UpdatedDate
    FROM B2B_AffiliateDeposit d
    LEFT JOIN AgencyMaster a ON a.AgencyCode = d.AD_AGNCODE
   WHERE (AGNCODE IS NULL OR AGNCODE = '' OR d.AD_AGNCODE = AGNCODE)
     AND (DPID IS NULL OR DPID = '' OR d.AD_TMID = DPID)
     AND (OrderId IS NULL OR OrderId = '' OR d.AD_ORDERID = OrderId)
     AND (AgencyName IS NULL OR AgencyName = '' OR a.AgencyName LIKE CONCAT('%', AgencyName, '%')
          OR d.AD_AGNNAME LIKE CONCAT('%', AgencyName, '%'))
     AND (PGStatus IS NULL OR PGStatus = '' OR d.AD_STATUS = PGStatus)
     AND (ApprovalStatus IS NULL OR ApprovalStatus = '' OR d.AD_ISAPPROVED = ApprovalStatus)
     AND (fromDay IS NULL OR d.AD_CREATEDDATE >= fromDay)
     AND (toDay IS NULL OR d.AD_CREATEDDATE < toDay + INTERVAL 1 DAY)
   ORDER BY d.AD_DEPOSITSEQ DESC;
END //

-- InsertDepositAccountDetails: a deposit an agency reports; the new id comes back in @id; the caller wants -1.
DROP PROCEDURE IF EXISTS B2B_InsertDepositAccountDetails //
CREATE PROCEDURE B2B_InsertDepositAccountDetails(
  IN AgencyID VARCHAR(20), IN AgencyCode VARCHAR(20), IN BranchID VARCHAR(20), IN BranchCode VARCHAR(20),
  IN DepositType INT, IN Currency VARCHAR(10), IN TransactionID VARCHAR(100), IN TransactionDate VARCHAR(30),
  IN AccountNumber VARCHAR(50), IN DepositedTo VARCHAR(200), IN BankName VARCHAR(200), IN BranchName VARCHAR(200),
  IN ChequeNumber VARCHAR(50), IN ChequeDate VARCHAR(30), IN DepositedAmount DECIMAL(18,2),
  IN MobileNumber VARCHAR(50), IN CreatedBy VARCHAR(50), IN Remarks VARCHAR(1000), OUT id VARCHAR(10))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO B2B_DepositAccountDetails (AgencyID, AgencyCode, BranchID, BranchCode, DepositType, Currency,
      TransactionID, TransactionDate, AccountNumber, DepositedTo, BankName, BranchName, ChequeNumber, ChequeDate,
      DepositedAmount, MobileNumber, Remarks, CreatedBy, CreatedDate)
  VALUES (AgencyID, AgencyCode, BranchID, BranchCode, DepositType, Currency,
      TransactionID, TransactionDate, AccountNumber, DepositedTo, BankName, BranchName, ChequeNumber, ChequeDate,
      DepositedAmount, MobileNumber, Remarks, CreatedBy, NOW());
  SET id = CAST(LAST_INSERT_ID() AS CHAR);
END //

-- GetB2B_AccountBookMaster: the active company accounts of a country (all countries when none is given).
DROP PROCEDURE IF EXISTS GetB2B_AccountBookMaster //
CREATE PROCEDURE GetB2B_AccountBookMaster(IN ABM_COUNTRYCODE VARCHAR(10))
BEGIN
  SELECT b.ABM_ACCOUNTBOOKID, b.ABM_COUNTRYCODE, b.ABM_BANKNAME, b.ABM_ACCOUNTNAME, b.ABM_ACCOUNTNUMBER,
         b.ABM_BRANCHNAME, b.ABM_SWIFTCODE, b.ABM_IBAN, b.ABM_CURRENCY
    FROM B2B_AccountBookMaster b
   WHERE b.ABM_ISACTIVE = 1
     AND (ABM_COUNTRYCODE IS NULL OR ABM_COUNTRYCODE = '' OR b.ABM_COUNTRYCODE = ABM_COUNTRYCODE)
   ORDER BY b.ABM_ACCOUNTBOOKID;
END //

DELIMITER ;
