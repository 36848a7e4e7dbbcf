/*
 * Tests drive VirtualCardClient.Invoke end to end against the CYVIVO API replacement, covering
 * card issue, balance deduction, currency conversion, refusal, unload, external activity, bad
 * credentials and the credentials cache. Each test first saves fresh credentials under a new
 * signon with a KWD funding account "KWD-001" and resets the shared cache so Invoke can find them.
 * The helpers build requests shaped as the plug-in's callers build them, and Balance measures the
 * funding account before and after through Invoke itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace DorvaRen.Tests
{
    // VirtualCardClient.Invoke as the plug-in calls it, with credentials saved through TransactionData, against the
    // CYVIVO API replacement.
    public class VirtualCardClientTests
    {
        [Fact]
        public void CardInTheFundingCurrencyTakesTheAmount()
        {
            string signon = SaveCredentials();
            // Read before issuing so the deduction can be checked as a difference rather than
            // against a fixed starting balance.
            double before = Balance(signon);

            VCNResponseDto card = Invoke(CardRequest(125.5, "KWD"), signon);

            Assert.Equal("000", card.Status);
            Assert.Equal(125.5, card.ConvertedAmount);
            // Doubles are compared to three decimal places, so rounding in the parsed balance
            // string does not fail the check.
            Assert.Equal(before - 125.5, Balance(signon), 3);
            // What VirtualCardIssue decrypts and stores. (Plugin.DecryptAES cannot run here: Mono lays out Plugin's
            // fields, which are WPF controls, before any of its methods runs.)
            Assert.All(new[] { card.AccountNumber, card.PanNumber, card.CVV, card.ExpiryDate, card.PubToken, card.VCNId }, Assert.NotEmpty);
        }

        [Fact]
        public void CardForAFareInAnotherCurrencyTakesTheConvertedAmount()
        {
            string signon = SaveCredentials();
            double before = Balance(signon);

            // The fare is in USD while the card is in KWD, so the replacement converts it: 100 USD
            // comes back as a ConvertedAmount of 30.7, and that converted figure, not 100, leaves
            // the balance.
            VCNResponseDto card = Invoke(CardRequest(100, "USD"), signon);

            Assert.Equal("000", card.Status);
            Assert.Equal(30.7, card.ConvertedAmount);
            Assert.Equal(before - 30.7, Balance(signon), 3);
        }

        [Fact]
        public void CardForAFareInACurrencyWithoutARateGivesTheConversionStatus()
        {
            string signon = SaveCredentials();

            Assert.Equal("12", Invoke(CardRequest(100, "GBP"), signon)?.Status);
        }

        [Fact]
        public void CardBeyondTheFundingBalanceIsRefusedWithTheBalance()
        {
            string signon = SaveCredentials();
            double before = Balance(signon);

            // One more than the whole available balance, so the request must be refused and
            // nothing deducted.
            VCNResponseDto card = Invoke(CardRequest(before + 1, "KWD"), signon);

            Assert.Equal(new[] { "51", "Insufficient fund for the transaction." }, new[] { card.Status, card.ReturnLabel });
            // The refusal carries the unchanged balance in cyvivoFundBalance, equal to the value
            // read before the attempt.
            Assert.Equal(before, card.cyvivoFundBalance);
        }

        [Fact]
        public void UnloadGivesTheAmountBackOnce()
        {
            string signon = SaveCredentials();
            double before = Balance(signon);
            VCNResponseDto card = Invoke(CardRequest(40, "KWD"), signon);

            // Unloading the full 40 returns the funding balance to its value before the card was
            // issued.
            Assert.Equal("000", Invoke(UnloadRequest(card, 40), signon).UnloadRes.Status);
            Assert.Equal(before, Balance(signon), 3);
            // A second unload of the same card gets no UnloadRes at all, so the amount cannot be
            // returned twice.
            Assert.Null(Invoke(UnloadRequest(card, 40), signon).UnloadRes);
        }

        [Fact]
        public void ExternalActivityIsKeptForAnIssuedCardOnly()
        {
            string signon = SaveCredentials();
            VCNResponseDto card = Invoke(CardRequest(10, "KWD"), signon);

            Assert.Equal("000", Invoke(UpdateRequest(card.PubToken, signon), signon).Status);
            // A token no card was issued for must not get the success status.
            Assert.NotEqual("000", Invoke(UpdateRequest("unknown-token", signon), signon).Status);
        }

        [Fact]
        public void WrongClientSecretGivesNoResponse()
        {
            // The credentials are saved and the cache reset as usual, so only the secret differs;
            // Invoke then returns null instead of a response.
            string signon = SaveCredentials("not-the-secret");

            Assert.Null(Invoke(CardRequest(10, "KWD"), signon));
        }

        [Fact]
        public void CredentialsSavedAfterTheCacheWasReadAppearOnlyAfterReset()
        {
            // Reading Value here fills the cache before the new credentials are inserted, which is
            // what makes the next assertion see stale data.
            Assert.NotNull(VirtualCardClient.CYVIVOCredentials.Value);
            string signon = Fixtures.NewSignon();
            Assert.True(TransactionData.InsertCyvivoCredentials(Fixtures.Credentials(signon, "KWD-001"), new List<AVCFund> { Fixtures.Fund(signon, "KWD-001", "KWD") }));

            // The cache still holds the earlier read, so the signon just inserted is absent until
            // Reset.
            Assert.DoesNotContain(VirtualCardClient.CYVIVOCredentials.Value, c => c.SignonId == signon);
            VirtualCardClient.CYVIVOCredentials.Reset();
            Assert.Contains(VirtualCardClient.CYVIVOCredentials.Value, c => c.SignonId == signon);
        }

        [Fact]
        public void CacheReadsAnEmptyAnswerOnce()
        {
            int reads = 0;
            // The loader counts its calls and answers null, to show a null result is cached like
            // any other.
            var cache = new LazyLoad<List<CredentialsDTO>>(() => { reads++; return null; });

            Assert.Null(cache.Value);
            Assert.Null(cache.Value);
            // Two reads of Value, one call to the loader: the null answer was kept rather than
            // reloaded.
            Assert.Equal(1, reads);
        }

        // Credentials with the default funding account in KWD, the cache reset as SaveAVC does.
        private static string SaveCredentials(string clientSecret = "s3cret")
        {
            string signon = Fixtures.NewSignon();
            Assert.True(TransactionData.InsertCyvivoCredentials(Fixtures.Credentials(signon, "KWD-001", clientSecret: clientSecret), new List<AVCFund> { Fixtures.Fund(signon, "KWD-001", "KWD") }));
            // Without this reset a cache read by an earlier test would not contain this signon and
            // Invoke would not find its credentials.
            VirtualCardClient.CYVIVOCredentials.Reset();
            return signon;
        }

        private static VCNResponseDto Invoke(VCNRequestDto request, string signon)
        {
            // Every request gets the same password id and the current time before it reaches the
            // client; callers need not set them.
            request.PasswordId = "ABC123";
            request.ToDayDateTime = DateTime.UtcNow.ToString("yyy-MM-dd hh:mm:ss");
            return new VirtualCardClient().Invoke(request, "KW", signon, Fixtures.Pcc, "KWD");
        }

        private static double Balance(string signon)
        {
            // For the GET_FUNDING_BALANCE method Invoke returns the balance response type, so the
            // cast gives access to Data.
            var balance = (AVCGetBalanceResponse)Invoke(new VCNRequestDto { MethodName = "GET_FUNDING_BALANCE", cyvivoFundingId = "KWD-001" }, signon);
            // AVAIL_BAL is a string; parsing with the invariant culture keeps the decimal point
            // meaning the same on any machine.
            return double.Parse(balance.Data.AVAIL_BAL, CultureInfo.InvariantCulture);
        }

        // As VirtualCardIssue asks for a KWD card: the fare currency and the card currency as VCNCurrencyCode numbers.
        private static VCNRequestDto CardRequest(double amount, string fareCurrency)
        {
            // The fare currency name is looked up in VCNCurrencyCode and sent as its numeric
            // value, as is the card currency KWD.
            Enum.TryParse(fareCurrency, out VCNCurrencyCode fare);
            return new VCNRequestDto
            {
                FullName = "JOHN SMITH", FirstName = "JOHN", LastName = "SMITH", Amount = amount, TransactionId = Fixtures.NewTransactionId(),
                SourceCurrency = ((int)fare).ToString(), DestinationCurrency = ((int)VCNCurrencyCode.KWD).ToString()
            };
        }

        // As VirtualCardUnloadAmount asks for the release of a card.
        private static VCNRequestDto UnloadRequest(VCNResponseDto card, double amount)
        {
            return new VCNRequestDto
            {
                MethodName = "LOAD_UNLOAD",
                VcUnloadRQ = new VCUnloadRequest { MethodName = "LOAD_UNLOAD", Input = new Input { AMOUNT = amount.ToString(), AMOUNT_CCY = ((int)VCNCurrencyCode.KWD).ToString(), INPUT_ID = card.AccountNumber, INPUT_TYPE = "A", SOURCE = "web portal", TXN_TYPE = "F" } }
            };
        }

        // As CYVIVOUpdate reports the tickets paid with a card.
        private static VCNRequestDto UpdateRequest(string publicToken, string signon)
        {
            return new VCNRequestDto
            {
                MethodName = "CREATE_UPDATE_EXTERNAL_ACTIVITY",
                cyvivoUpdate = new CYVIVOUpdate
                {
                    transType = "TICKET", currencyCode = "KWD", publicToken = publicToken, transNumber = new List<string> { "2291234567890" }, transName = new List<string> { "SMITH JOHN" },
                    transCardNumber = new List<string> { "XXXXXXXXXXXX7899" }, transSignOn = signon, transPCC = new List<string> { Fixtures.Pcc }, transAirLine = new List<string> { "KU" }
                }
            };
        }
    }
}
