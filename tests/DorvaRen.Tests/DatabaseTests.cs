/*
 * Runs TransactionData's save, read and update calls against a live database and checks what comes
 * back. Fixtures builds each row the way the plug-in does, and every test saves under a signon of
 * its own, so reads filtered by that signon see only that test's rows. The first class covers
 * saving credentials, the life of one card from insert to the CYVIVO report, the report's date,
 * PCC and funding-account filters, and the airline list. The second class briefly points the
 * program-wide connection string at an address that cannot be reached, and puts it back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace DorvaRen.Tests
{
    // TransactionData as the plug-in calls it, against the SQL Server replacement.
    public class DatabaseTests
    {
        [Fact]
        public void SavedCredentialsComeBackOncePerFundingAccountCurrencyEachComplete()
        {
            string signon = Fixtures.NewSignon();

            // The credential keys name KWD-001 as the default account, and the two funds are
            // different accounts, USD-001 and KWD-001, so the save must succeed.
            Assert.True(TransactionData.InsertCyvivoCredentials(Fixtures.Credentials(signon, "KWD-001"),
                new List<AVCFund> { Fixtures.Fund(signon, "USD-001", "USD"), Fixtures.Fund(signon, "KWD-001", "KWD") }));

            // Ordering by currency fixes the expected order: KWD comes before USD.
            var credentials = TransactionData.GetCYVIVOCredentials().Where(c => c.SignonId == signon).OrderBy(c => c.CurrencyCode).ToList();
            // Two funds in give two rows back, each with its fund's currency. The USD row shows
            // USD even though every credential mapping row carries KWD.
            Assert.Equal(new[] { "KWD", "USD" }, credentials.Select(c => c.CurrencyCode));
            Assert.Equal(new[] { "KWD-001", "USD-001" }, credentials.Select(c => c.FundingID));
            // Names come from the funds ("KWD-001 name"), not from the mapping's AccountName value
            // "Default account".
            Assert.Equal(new[] { "KWD-001 name", "USD-001 name" }, credentials.Select(c => c.AccountName));
            Assert.All(credentials, c =>
            {
                // The rest of each row repeats the shared credential keys and signon details for
                // every funding account: PCC 7KW1, country KW, and Fixtures' defaults for product,
                // client, secret, key, channel and URI.
                Assert.Equal(new[] { Fixtures.Pcc, "KW", "12", "DORVAREN", "s3cret", "K1", Fixtures.KeyValue, "1", Fixtures.ServiceUri },
                    new[] { c.SignonPcc, c.CountryCode, c.ProductID, c.ClientID, c.ClientSecret, c.KeyID, c.KeyValue, c.Channel, c.ServiceUri });
            });
        }

        [Fact]
        public void SaveWhoseLastRowIsRefusedIsRolledBackWhole()
        {
            string signon = Fixtures.NewSignon();

            // The default funding account, added last as SaveAVC does, repeats one of the grid.
            Assert.False(TransactionData.InsertCyvivoCredentials(Fixtures.Credentials(signon, "KWD-001"),
                new List<AVCFund> { Fixtures.Fund(signon, "KWD-001", "USD"), Fixtures.Fund(signon, "KWD-001", "KWD") }));

            // Nothing is left for this signon, not even the first fund, which would have been
            // accepted on its own. A false return therefore means that the whole save was
            // discarded.
            Assert.DoesNotContain(TransactionData.GetCYVIVOCredentials(), c => c.SignonId == signon);
        }

        [Fact]
        public void StoredCardComesBackAndShowsItsUpdates()
        {
            string signon = Fixtures.NewSignon();
            // A date of now keeps the card inside the report's 30-day window, so the reads below
            // find it.
            var card = Fixtures.Card(signon, "KWD-001", DateTime.Now);
            Assert.True(TransactionData.InsertVirtualCardDetails(card));

            // Single also checks that exactly one card matches this signon, PCC and funding
            // account.
            var stored = TransactionData.GetCYVIVOVirtualCardDetails(signon, Fixtures.Pcc, "KWD-001").Single();
            // The card was inserted with ExpiryDate "2029" and ExpiryMonth "08", and the read
            // gives ExpiryDate back as "08/29". TicketingDate is still empty because no form of
            // payment has been applied yet.
            Assert.Equal(new object[] { card.TransactionId, "4000001234567899", "08/29", "08", "KWD", 125.5, Fixtures.Pcc, "Open", "" },
                new object[] { stored.TransactionId, stored.AccountNumber, stored.ExpiryDate, stored.ExpiryMonth, stored.VirtualCardCurrency, stored.Amount, stored.CreatorSignOnPcc, stored.ReturnLabel, stored.TicketingDate });
            // The flag is null, not false, until UpdateVirtualCardCyvivoUpdate has run.
            Assert.Null(stored.IsCyvivoUpdated);

            // Applied as the ticket's form of payment, with the date as SetBookingFileFOP writes it.
            Assert.True(TransactionData.UpdateVirtualCardFOP(new VirtualCardResponseDetails { PNR = card.PNR, AccountNumber = card.AccountNumber, CreatorSignOn = signon, FundingId = "KWD-001", FOPType = "TICKET", TicketingDate = new DateTime(2026, 12, 10, 15, 5, 0).ToString("yyyy-MM-dd HH:mm:ss") }));
            // The card is read again because stored holds the values from before the update.
            stored = TransactionData.GetCYVIVOVirtualCardDetails(signon, Fixtures.Pcc, "KWD-001").Single();
            // The update sent "2026-12-10 15:05:00", and only the date part, "2026-12-10", comes
            // back.
            Assert.Equal(new[] { "TICKET", "2026-12-10" }, new[] { stored.FOPType, stored.TicketingDate });

            // Released from the AVC report, as VirtualCardUnloadAmount records it.
            Assert.True(TransactionData.UpdateVirtualCardDetails(new VirtualCardResponseDetails { TransactionId = card.TransactionId, PNR = card.PNR, AccountNumber = card.AccountNumber, CreatorSignOn = signon, CreatorSignOnPcc = Fixtures.Pcc, FundingId = "KWD-001", ReturnLabel = "Unloaded", IsUnloaded = true }));
            // Single still finds one card, now labelled "Unloaded" instead of "Open", so the
            // update changed the stored row rather than adding a second one.
            Assert.Equal("Unloaded", TransactionData.GetCYVIVOVirtualCardDetails(signon, Fixtures.Pcc, "KWD-001").Single().ReturnLabel);

            // Reported to CYVIVO after ticketing.
            Assert.True(TransactionData.UpdateVirtualCardCyvivoUpdate(new VirtualCardResponseDetails { PNR = card.PNR, AccountNumber = card.AccountNumber, TransactionId = card.TransactionId, PubToken = card.PubToken, FOPType = "TICKET", IsCyvivoUpdated = true, TransNumber = "2291234567890", TransName = "SMITH JOHN", TransCardNumber = "XXXXXXXXXXXX7899", TransSignOn = signon, TransPCC = Fixtures.Pcc, TransAirLine = "KU" }));
            // It is now true, where it was null after the insert.
            Assert.True(TransactionData.GetCYVIVOVirtualCardDetails(signon, Fixtures.Pcc, "KWD-001").Single().IsCyvivoUpdated);
        }

        [Fact]
        public void UpdateOfACardThatIsNotStoredFails()
        {
            string signon = Fixtures.NewSignon();

            // The fresh signon has no stored card, so the update matches nothing and must report
            // false.
            Assert.False(TransactionData.UpdateVirtualCardFOP(new VirtualCardResponseDetails { PNR = "ABC123", AccountNumber = "4000001234567899", CreatorSignOn = signon, FundingId = "KWD-001", FOPType = "EMD", TicketingDate = "2026-12-10 09:05:00" }));
        }

        [Fact]
        public void ReportListsOnlyTheCardsOfItsPccAndFundingAccountFromTheLast30Days()
        {
            string signon = Fixtures.NewSignon();
            // At 29 days old this card is inside the window, and the 31-day-old card below is
            // outside it; together they bracket the 30-day cutoff.
            var listed = Fixtures.Card(signon, "KWD-001", DateTime.Now.AddDays(-29));
            var old = Fixtures.Card(signon, "KWD-001", DateTime.Now.AddDays(-31));
            var otherFund = Fixtures.Card(signon, "USD-001", DateTime.Now);
            var otherPcc = Fixtures.Card(signon, "KWD-001", DateTime.Now);
            // Only its PCC differs from the listed card's, so this card tests the PCC filter on
            // its own.
            otherPcc.CreatorSignOnPcc = "9XX9";
            foreach (var card in new[] { listed, old, otherFund, otherPcc })
            {
                // All four cards must be stored, so that only the report's filters can account for
                // three of them being missing.
                Assert.True(TransactionData.InsertVirtualCardDetails(card));
            }

            // Exactly one id comes back. The 31-day-old card, the USD-001 card and the 9XX9 card
            // are all left out.
            Assert.Equal(new[] { listed.TransactionId }, TransactionData.GetCYVIVOVirtualCardDetails(signon, Fixtures.Pcc, "KWD-001").Select(card => card.TransactionId));
        }

        [Fact]
        public void SupportedAirlinesComeFromTheDatabase()
        {
            // Contains is used rather than Equal, so other airlines in the list do not matter;
            // only KU with its name is required.
            Assert.Contains(TransactionData.GetCyvivoSupportedAirlines(), airline => airline.Code == "KU" && airline.Name == "Kuwait Airways");
        }
    }

    // The connection setting is the whole program's, so these run alone, after the others.
    [CollectionDefinition(nameof(UnreachableDatabaseTests), DisableParallelization = true)]
    [Collection(nameof(UnreachableDatabaseTests))]
    public class UnreachableDatabaseTests
    {
        [Fact]
        public void ReadsFromADatabaseThatCannotBeReachedGiveNoListRatherThanAnEmptyOne()
        {
            // The setting is saved first so that finally can restore it, because
            // Properties.Settings.Default is shared by the whole test run.
            string connection = Properties.Settings.Default.VCDataConnectionString;
            Properties.Settings.Default["VCDataConnectionString"] = "Server=127.0.0.1,1;Database=DorvaRen;User ID=dorvaren;Password=dorvaren;Connect Timeout=1;";
            try
            {
                // A failed connection gives null, which is distinct from the empty list a
                // reachable database with no matching rows would give.
                Assert.Null(TransactionData.GetCYVIVOCredentials());
                Assert.Null(TransactionData.GetCYVIVOVirtualCardDetails(Fixtures.NewSignon(), Fixtures.Pcc, "KWD-001"));
            }
            finally
            {
                // Restoring the setting in finally keeps later tests on the working database even
                // when an assertion above fails.
                Properties.Settings.Default["VCDataConnectionString"] = connection;
            }
        }
    }
}
