using System;
using System.Collections.Generic;

namespace DorvaRen.Tests
{
    // Rows as the plug-in saves them: SaveAVC's credential keys and funding accounts, VirtualCardIssue's card.
    internal static class Fixtures
    {
        /// <summary>
        /// All fixture rows share this PCC, and the report filters by it.
        /// </summary>
        internal const string Pcc = "7KW1";

        // One generator for all tests: generators made in the same moment give the same numbers.
        private static readonly Random Random = new Random();

        /// <summary>
        /// Transaction ids run from 1 to 10,000,000 and are never 0.
        /// </summary>
        internal static long NewTransactionId()
        {
            // Random is not thread-safe, and xUnit runs test classes in parallel.
            lock (Random)
            {
                return Random.Next(10000000) + 1;
            }
        }

        // A signon of its own for each test, so that tests sharing the database do not see each other's rows.
        internal static string NewSignon()
        {
            // The result is "ZZ" followed by 6 upper-case hex digits, 8 characters in all, e.g.
            // "ZZ3F9A0C".
            return "ZZ" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpperInvariant();
        }

        /// <summary>
        /// This gives one MappingDTO per credential key. The defaults are the values DatabaseTests
        /// expects back, so changing one means changing its asserts.
        /// </summary>
        internal static List<MappingDTO> Credentials(string signon, string fundingAccount, string clientId = "DORVAREN", string clientSecret = "s3cret", string keyId = "K1", string keyValue = KeyValue, string serviceUri = ServiceUri)
        {
            var values = new[]
            {
                new[] { "FundingID", fundingAccount }, new[] { "AccountName", "Default account" }, new[] { "ProductID", "12" },
                new[] { "ClientID", clientId }, new[] { "ClientSecret", clientSecret }, new[] { "KeyID", keyId },
                new[] { "KeyValue", keyValue }, new[] { "Channel", "1" }, new[] { "ServiceUri", serviceUri }
            };
            var mapping = new List<MappingDTO>();
            foreach (var value in values)
            {
                // Every row repeats the same signon, PCC, currency and country.
                mapping.Add(new MappingDTO { Key = value[0], Value = value[1], SignonId = signon, SignonPcc = Pcc, SignonName = "DORVA TRAVEL", CurrencyCode = "KWD", CountryCode = "KW" });
            }
            return mapping;
        }

        internal static AVCFund Fund(string signon, string account, string currency)
        {
            // DatabaseTests checks for this account name, the account followed by " name".
            return new AVCFund { SignonId = signon, SignonPcc = Pcc, fundingAccount = account, fundingAccountName = account + " name", fundingCurrency = currency };
        }

        /// <summary>
        /// VCNId, PubToken and AccountID are built from the transaction id, so id 42 gives "V42",
        /// "P42" and "A42". ModifiedDate decides whether the 30-day report lists the card.
        /// </summary>
        internal static VirtualCardResponseDetails Card(string signon, string fundingId, DateTime modified)
        {
            long transactionId = NewTransactionId();
            return new VirtualCardResponseDetails
            {
                TransactionId = transactionId, PNR = "ABC123", Tocken = "token", AccountNumber = "4000001234567899", ExpiryDate = "2029", ExpiryMonth = "08",
                CVV = "123", PanNumber = "4000001234567899", CustomerId = "C1", AccountHolder = "JOHN SMITH", VCNId = "V" + transactionId, PubToken = "P" + transactionId,
                Status = "000", ReturnLabel = "Open", ModifiedDate = modified, Amount = 125.5, VirtualCardCurrency = "KWD", AccountID = "A" + transactionId,
                CreatorSignOn = signon, CreatorSignOnPcc = Pcc, FundingId = fundingId, ProductID = "12", PNRCurrency = "KWD", ConversionRate = 1, PNRAmount = 125.5
            };
        }

        // The CYVIVO replacement in stubs/CyvivoApi and a key of its data file.
        internal const string ServiceUri = "http://127.0.0.1:14380/cyvivo/";
        internal const string KeyValue = "00112233445566778899AABBCCDDEEFF";
    }
}
