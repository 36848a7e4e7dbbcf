-- DorvaRen database: the tables and the stored procedures that TransactionData calls (DBDetails.StoredProcedures).

CREATE TABLE dbo.CyvivoCredentials
(
    Id BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    [Key] NVARCHAR(50) NOT NULL,
    [Value] NVARCHAR(500) NOT NULL,
    SignonId NVARCHAR(20) NOT NULL,
    SignonName VARCHAR(100) NULL,
    CurrencyCode VARCHAR(3) NOT NULL,
    CountryCode VARCHAR(2) NOT NULL,
    SignonPcc NVARCHAR(10) NOT NULL
);
GO

CREATE TABLE dbo.CyvivoFundingIds
(
    Id BIGINT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SignonId NVARCHAR(20) NOT NULL,
    FundingId VARCHAR(50) NOT NULL,
    FundingName VARCHAR(100) NOT NULL,
    CurrencyCode VARCHAR(3) NOT NULL,
    SignonPcc NVARCHAR(10) NOT NULL,
    CONSTRAINT UQ_CyvivoFundingIds UNIQUE (SignonId, SignonPcc, FundingId)
);
GO

CREATE TABLE dbo.VirtualCardDetails
(
    TransactionId BIGINT NOT NULL PRIMARY KEY,
    PNR NVARCHAR(10) NOT NULL,
    Tocken NVARCHAR(1000) NULL,
    AccountNumber NVARCHAR(20) NOT NULL,
    ExpiryDate VARCHAR(4) NOT NULL,
    ExpiryMonth VARCHAR(2) NOT NULL,
    CVV VARCHAR(4) NULL,
    PanNumber VARCHAR(20) NULL,
    CustomerId VARCHAR(50) NULL,
    AccountHolder VARCHAR(100) NULL,
    VCNId NVARCHAR(50) NULL,
    PubToken NVARCHAR(100) NULL,
    Status NVARCHAR(10) NULL,
    ReturnLabel NVARCHAR(100) NULL,
    ModifiedDate DATETIME NOT NULL,
    Amount DECIMAL(18,3) NOT NULL,
    VirtualCardCurrency VARCHAR(3) NOT NULL,
    IsUnloaded BIT NOT NULL,
    AccountID NVARCHAR(50) NULL,
    CreatorSignOn NVARCHAR(20) NOT NULL,
    CreatorSignOnPcc NVARCHAR(10) NOT NULL,
    FundingId NVARCHAR(50) NOT NULL,
    TicketingDate DATETIME NULL,
    FOPType NVARCHAR(10) NULL,
    Remarks NVARCHAR(500) NULL,
    ProductID NVARCHAR(20) NULL,
    PNRCurrency NVARCHAR(3) NULL,
    ConversionRate DECIMAL(18,6) NULL,
    PNRAmount DECIMAL(18,3) NULL,
    IsCyvivoUpdated BIT NULL,
    TransNumber NVARCHAR(500) NULL,
    TransName NVARCHAR(500) NULL,
    TransCardNumber NVARCHAR(500) NULL,
    TransSignOn NVARCHAR(500) NULL,
    TransPCC NVARCHAR(500) NULL,
    TransAirLine NVARCHAR(500) NULL
);
GO

CREATE TABLE dbo.CyvivoSupportedAirlines
(
    AirlineCode VARCHAR(3) NOT NULL PRIMARY KEY,
    AirlineName NVARCHAR(100) NOT NULL
);
GO

INSERT INTO dbo.CyvivoSupportedAirlines (AirlineCode, AirlineName) VALUES ('KU', 'Kuwait Airways');
INSERT INTO dbo.CyvivoSupportedAirlines (AirlineCode, AirlineName) VALUES ('J9', 'Jazeera Airways');
GO

-- One row per credential key of a signon, PCC, country and currency.
CREATE PROCEDURE dbo.InsertCyvivoCredentials
    @Key NVARCHAR(50),
    @Value NVARCHAR(500),
    @SignonId NVARCHAR(20),
    @SignonName VARCHAR(100),
    @CurrencyCode VARCHAR(3),
    @CountryCode VARCHAR(2),
    @SignonPcc NVARCHAR(10)
AS
BEGIN
    INSERT INTO dbo.CyvivoCredentials ([Key], [Value], SignonId, SignonName, CurrencyCode, CountryCode, SignonPcc)
    VALUES (@Key, @Value, @SignonId, @SignonName, @CurrencyCode, @CountryCode, @SignonPcc);
END
GO

CREATE PROCEDURE dbo.InsertCyvivoFundingIds
    @SignonId NVARCHAR(20),
    @FundingId VARCHAR(50),
    @FundingName VARCHAR(100),
    @CurrencyCode VARCHAR(3),
    @SignonPcc NVARCHAR(10)
AS
BEGIN
    INSERT INTO dbo.CyvivoFundingIds (SignonId, FundingId, FundingName, CurrencyCode, SignonPcc)
    VALUES (@SignonId, @FundingId, @FundingName, @CurrencyCode, @SignonPcc);
END
GO

-- The credential rows of a signon and PCC once per funding account, under that account's currency.
CREATE PROCEDURE dbo.GetCYVIVOCredentials
AS
BEGIN
    SELECT c.[Key],
           CASE c.[Key] WHEN 'FundingID' THEN f.FundingId WHEN 'AccountName' THEN f.FundingName ELSE c.[Value] END AS [Value],
           c.SignonId, c.SignonName, c.CountryCode, f.CurrencyCode, c.SignonPcc
    FROM dbo.CyvivoCredentials c
    INNER JOIN dbo.CyvivoFundingIds f ON f.SignonId = c.SignonId AND f.SignonPcc = c.SignonPcc;
END
GO

CREATE PROCEDURE dbo.GetCyvivoSupportedAirlines
AS
BEGIN
    SELECT AirlineCode, AirlineName FROM dbo.CyvivoSupportedAirlines;
END
GO

CREATE PROCEDURE dbo.InsertVirtualCardDetails
    @TransactionId BIGINT,
    @PNR NVARCHAR(10),
    @Tocken NVARCHAR(1000),
    @AccountNumber NVARCHAR(20),
    @ExpiryDate VARCHAR(4),
    @ExpiryMonth VARCHAR(2),
    @CVV VARCHAR(4),
    @PanNumber VARCHAR(20),
    @CustomerId VARCHAR(50),
    @AccountHolder VARCHAR(100),
    @VCNId NVARCHAR(50),
    @PubToken NVARCHAR(100),
    @Status NVARCHAR(10),
    @ReturnLabel NVARCHAR(100),
    @ModifiedDate DATETIME,
    @Amount DECIMAL(18,3),
    @VirtualCardCurrency VARCHAR(3),
    @IsUnloaded BIT,
    @AccountID NVARCHAR(50),
    @CreatorSignOn NVARCHAR(20),
    @FundingId NVARCHAR(50),
    @TicketingDate DATETIME,
    @FOPType NVARCHAR(10),
    @Remarks NVARCHAR(500),
    @ProductID NVARCHAR(20),
    @PNRCurrency NVARCHAR(3),
    @ConversionRate DECIMAL(18,6),
    @PNRAmount DECIMAL(18,3),
    @CreatorSignOnPcc NVARCHAR(10)
AS
BEGIN
    INSERT INTO dbo.VirtualCardDetails (TransactionId, PNR, Tocken, AccountNumber, ExpiryDate, ExpiryMonth, CVV, PanNumber,
        CustomerId, AccountHolder, VCNId, PubToken, Status, ReturnLabel, ModifiedDate, Amount, VirtualCardCurrency, IsUnloaded,
        AccountID, CreatorSignOn, FundingId, TicketingDate, FOPType, Remarks, ProductID, PNRCurrency, ConversionRate, PNRAmount,
        CreatorSignOnPcc)
    VALUES (@TransactionId, @PNR, @Tocken, @AccountNumber, @ExpiryDate, @ExpiryMonth, @CVV, @PanNumber,
        @CustomerId, @AccountHolder, @VCNId, @PubToken, @Status, @ReturnLabel, @ModifiedDate, @Amount, @VirtualCardCurrency, @IsUnloaded,
        @AccountID, @CreatorSignOn, @FundingId, @TicketingDate, @FOPType, @Remarks, @ProductID, @PNRCurrency, @ConversionRate, @PNRAmount,
        @CreatorSignOnPcc);
END
GO

-- The card applied as the form of payment of a ticket or an EMD.
CREATE PROCEDURE dbo.UpdateVirtualCardFOP
    @PNR NVARCHAR(10),
    @AccountNumber NVARCHAR(20),
    @CreatorSignOn NVARCHAR(20),
    @FundingId NVARCHAR(50),
    @FOPType NVARCHAR(10),
    @TicketingDate DATETIME
AS
BEGIN
    UPDATE dbo.VirtualCardDetails
    SET FOPType = @FOPType, TicketingDate = @TicketingDate
    WHERE PNR = @PNR AND AccountNumber = @AccountNumber AND CreatorSignOn = @CreatorSignOn AND FundingId = @FundingId;
END
GO

-- The card released (unloaded) at CYVIVO.
CREATE PROCEDURE dbo.UpdateVirtualCardDetails
    @TransactionId BIGINT,
    @PNR NVARCHAR(10),
    @AccountNumber NVARCHAR(20),
    @ReturnLabel NVARCHAR(100),
    @IsUnloaded BIT,
    @CreatorSignOn NVARCHAR(20),
    @FundingId NVARCHAR(50),
    @Remarks NVARCHAR(500),
    @CreatorSignOnPcc NVARCHAR(10)
AS
BEGIN
    UPDATE dbo.VirtualCardDetails
    SET ReturnLabel = @ReturnLabel, IsUnloaded = @IsUnloaded, Remarks = @Remarks
    WHERE TransactionId = @TransactionId AND PNR = @PNR AND AccountNumber = @AccountNumber AND CreatorSignOn = @CreatorSignOn
        AND FundingId = @FundingId AND CreatorSignOnPcc = @CreatorSignOnPcc;
END
GO

-- The ticket or EMD numbers reported to CYVIVO for the card.
CREATE PROCEDURE dbo.UpdateVirtualCardCyvivoUpdate
    @PNR NVARCHAR(10),
    @AccountNumber NVARCHAR(20),
    @TransactionId BIGINT,
    @PubToken NVARCHAR(100),
    @FOPType NVARCHAR(10),
    @IsCyvivoUpdated BIT,
    @TransNumber NVARCHAR(500),
    @TransName NVARCHAR(500),
    @TransCardNumber NVARCHAR(500),
    @TransSignOn NVARCHAR(500),
    @TransPCC NVARCHAR(500),
    @TransAirLine NVARCHAR(500)
AS
BEGIN
    UPDATE dbo.VirtualCardDetails
    SET IsCyvivoUpdated = @IsCyvivoUpdated, TransNumber = @TransNumber, TransName = @TransName, TransCardNumber = @TransCardNumber,
        TransSignOn = @TransSignOn, TransPCC = @TransPCC, TransAirLine = @TransAirLine
    WHERE TransactionId = @TransactionId AND PNR = @PNR AND AccountNumber = @AccountNumber AND PubToken = @PubToken AND FOPType = @FOPType;
END
GO

-- The AVC report: the cards of a signon, PCC and funding account from the last 30 days.
CREATE PROCEDURE dbo.GetCYVIVOVirtualCardDetails
    @CreatorSignOn NVARCHAR(20),
    @FundingId NVARCHAR(50),
    @CreatorSignOnPcc NVARCHAR(10)
AS
BEGIN
    SELECT TransactionId, PNR, Tocken, AccountNumber, ExpiryDate, ExpiryMonth, CVV, PanNumber, CustomerId, AccountHolder, VCNId,
        PubToken, Status, ReturnLabel, ModifiedDate, Amount, VirtualCardCurrency, AccountID, CreatorSignOn,
        CreatorSignOnPcc AS SignonPcc, FundingId, TicketingDate, FOPType, Remarks, IsCyvivoUpdated
    FROM dbo.VirtualCardDetails
    WHERE CreatorSignOn = @CreatorSignOn AND CreatorSignOnPcc = @CreatorSignOnPcc AND FundingId = @FundingId
        AND ModifiedDate >= DATEADD(DAY, -30, GETDATE())
    ORDER BY ModifiedDate DESC;
END
GO

CREATE PROCEDURE dbo.GetCYVIVOVirtualCards
    @CreatorSignOn NVARCHAR(20),
    @VirtualCardCurrency NVARCHAR(3)
AS
BEGIN
    SELECT TransactionId, PNR, Tocken, AccountNumber, ExpiryDate, ExpiryMonth, CVV, PanNumber, CustomerId, AccountHolder, VCNId,
        PubToken, Status, ReturnLabel, ModifiedDate, Amount, VirtualCardCurrency, AccountID, CreatorSignOn, FundingId,
        TicketingDate, FOPType, Remarks
    FROM dbo.VirtualCardDetails
    WHERE CreatorSignOn = @CreatorSignOn AND VirtualCardCurrency = @VirtualCardCurrency;
END
GO
