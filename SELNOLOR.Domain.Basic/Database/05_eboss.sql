-- 05_eboss.sql: what the service keeps of the eBoss accounting service: each agency/branch account's balance as
-- eBoss last gave it (AgencyBranchBalance; an agency's own account has ABB_BRNCODE ''), and every exchange with
-- eBoss (EBossExchangeLog). The hold balance comes from the ledger of 08_balance.sql (B2B_fnOpenHoldAmount).

CREATE TABLE IF NOT EXISTS AgencyBranchBalance (
  ABB_ID         INT AUTO_INCREMENT PRIMARY KEY,
  ABB_AGNCODE    VARCHAR(20) NOT NULL,
  ABB_BRNCODE    VARCHAR(30) NOT NULL DEFAULT '',
  ABB_AGNCUR     VARCHAR(10),
  ABB_AVLBLNC    DECIMAL(18,2),          -- deposit balance
  ABB_CRDBLNC    DECIMAL(18,2),          -- available credit
  ABB_CYCDAYS    INT,                    -- payment-cycle days
  ABB_UPDATEDATE DATETIME,
  UNIQUE KEY UX_ABB_ACCOUNT (ABB_AGNCODE, ABB_BRNCODE)
);

CREATE TABLE IF NOT EXISTS EBossExchangeLog (
  EBX_ID           INT AUTO_INCREMENT PRIMARY KEY,
  EBX_TBLNAME      VARCHAR(50),          -- the request kind, lower-cased: creditcheck, agency, receipt, htl_invoice...
  EBX_REFID        VARCHAR(100),         -- the caller's ID (DisplayMyBalance: AGNCODE_BRNCODE)
  EBX_STATUS       VARCHAR(5),           -- 1 success, 0 failure
  EBX_CREDITNOTENO VARCHAR(50),
  EBX_RECEIPTNO    VARCHAR(50),
  EBX_INVOICENO    VARCHAR(50),
  EBX_REQUEST      MEDIUMTEXT,
  EBX_RESPONSE     MEDIUMTEXT,
  EBX_CREATEDDATE  DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
  KEY IX_EBX_REF (EBX_TBLNAME, EBX_REFID)
);

DELIMITER //

-- DisplayMyBalance, CallEBoss and CallEBossNew record each exchange (their callers ignore the return).
DROP PROCEDURE IF EXISTS B2B_UpdateEBossStatus //
CREATE PROCEDURE B2B_UpdateEBossStatus(
  IN TblName VARCHAR(50), IN ID VARCHAR(100), IN EBossStatus VARCHAR(5), IN CreditNoteNumber VARCHAR(50),
  IN EBossReq MEDIUMTEXT, IN EBossRes MEDIUMTEXT, IN RecieptNo VARCHAR(50), IN InvoiceNo VARCHAR(50))
COMMENT 'SET NOCOUNT ON'
BEGIN
  INSERT INTO EBossExchangeLog (EBX_TBLNAME, EBX_REFID, EBX_STATUS, EBX_CREDITNOTENO, EBX_RECEIPTNO, EBX_INVOICENO,
      EBX_REQUEST, EBX_RESPONSE)
  VALUES (TblName, ID, EBossStatus, NULLIF(CreditNoteNumber, ''), NULLIF(RecieptNo, ''), NULLIF(InvoiceNo, ''),
      EBossReq, EBossRes);
END //

-- Stores the balance eBoss gave for the account; a blank value keeps what was stored.
DROP PROCEDURE IF EXISTS B2B_StoreAgencyBranchBalance //
CREATE PROCEDURE B2B_StoreAgencyBranchBalance(
  IN pAgencyCode VARCHAR(20), IN pBranchCode VARCHAR(30), IN pCurrency VARCHAR(10), IN pDeposit VARCHAR(40),
  IN pCredit VARCHAR(40), IN pDays VARCHAR(20), IN pDate DATETIME)
BEGIN
  INSERT INTO AgencyBranchBalance (ABB_AGNCODE, ABB_BRNCODE, ABB_AGNCUR, ABB_AVLBLNC, ABB_CRDBLNC, ABB_CYCDAYS, ABB_UPDATEDATE)
  VALUES (pAgencyCode, IFNULL(pBranchCode, ''), NULLIF(TRIM(pCurrency), ''),
      CAST(NULLIF(TRIM(pDeposit), '') AS DECIMAL(18,2)), CAST(NULLIF(TRIM(pCredit), '') AS DECIMAL(18,2)),
      CAST(NULLIF(TRIM(pDays), '') AS SIGNED), IFNULL(pDate, NOW()))
  ON DUPLICATE KEY UPDATE
      ABB_AGNCUR = IFNULL(VALUES(ABB_AGNCUR), ABB_AGNCUR), ABB_AVLBLNC = IFNULL(VALUES(ABB_AVLBLNC), ABB_AVLBLNC),
      ABB_CRDBLNC = IFNULL(VALUES(ABB_CRDBLNC), ABB_CRDBLNC), ABB_CYCDAYS = IFNULL(VALUES(ABB_CYCDAYS), ABB_CYCDAYS),
      ABB_UPDATEDATE = VALUES(ABB_UPDATEDATE);
END //

-- DisplayMyBalance (@STATUS 'UPDATEBAL'): stores the balance and answers the account's hold balance (the holds
-- still open in the ledger) in the first cell. The UpdateAgencyBranchBalance operation: with @STATUS 'UPDATE' it
-- stores the balance given, with any other status it only reads; it answers the stored account as DepositBalance,
-- AvailableCreditBalance, PaymentCycleDays, LastUpdate (no row for an account never stored).
DROP PROCEDURE IF EXISTS UpdateAgencyBranchBalance //
CREATE PROCEDURE UpdateAgencyBranchBalance(
  IN ABB_AGNCODE VARCHAR(20), IN ABB_BRNCODE VARCHAR(30), IN ABB_AGNCUR VARCHAR(10), IN ABB_AVLBLNC VARCHAR(40),
  IN ABB_CRDBLNC VARCHAR(40), IN ABB_CYCDAYS VARCHAR(20), IN STATUS VARCHAR(20), IN UPDATEDATE DATETIME)
BEGIN
  IF UPPER(IFNULL(STATUS, '')) IN ('UPDATEBAL', 'UPDATE') AND IFNULL(TRIM(ABB_AGNCODE), '') <> '' THEN
    CALL B2B_StoreAgencyBranchBalance(ABB_AGNCODE, ABB_BRNCODE, ABB_AGNCUR, ABB_AVLBLNC, ABB_CRDBLNC, ABB_CYCDAYS, UPDATEDATE);
  END IF;
  IF UPPER(IFNULL(STATUS, '')) = 'UPDATEBAL' THEN
    SELECT B2B_fnOpenHoldAmount(ABB_AGNCODE, ABB_BRNCODE) AS HoldBalance;
  ELSE
    SELECT b.ABB_AVLBLNC AS DepositBalance, b.ABB_CRDBLNC AS AvailableCreditBalance, b.ABB_CYCDAYS AS PaymentCycleDays,
           DATE_FORMAT(b.ABB_UPDATEDATE, '%W, %d %M %Y %H:%i:%s') AS LastUpdate, b.ABB_AGNCUR AS AgencyCurrency,
           B2B_fnOpenHoldAmount(b.ABB_AGNCODE, b.ABB_BRNCODE) AS HoldBalance
      FROM AgencyBranchBalance b
     WHERE b.ABB_AGNCODE = ABB_AGNCODE AND b.ABB_BRNCODE = IFNULL(ABB_BRNCODE, '');
  END IF;
END //

-- CallEBossNew (an invoice booked): stores the balance eBoss gave with the invoice (its caller ignores the return).
DROP PROCEDURE IF EXISTS usp_UpdateAgencyBranchBalance //
CREATE PROCEDURE usp_UpdateAgencyBranchBalance(
  IN ABB_AGNCODE VARCHAR(20), IN ABB_BRNCODE VARCHAR(30), IN ABB_AGNCUR VARCHAR(10), IN ABB_AVLBLNC VARCHAR(40),
  IN ABB_CRDBLNC VARCHAR(40), IN ABB_CYCDAYS VARCHAR(20), IN STATUS VARCHAR(20), IN UPDATEDATE DATETIME)
COMMENT 'SET NOCOUNT ON'
BEGIN
  IF IFNULL(TRIM(ABB_AGNCODE), '') <> '' THEN
    CALL B2B_StoreAgencyBranchBalance(ABB_AGNCODE, ABB_BRNCODE, ABB_AGNCUR, ABB_AVLBLNC, ABB_CRDBLNC, ABB_CYCDAYS, UPDATEDATE);
  END IF;
END //

DELIMITER ;
