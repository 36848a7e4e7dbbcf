/*
 * Builds and resets the plugin's credential boxes and grids, and reads host command output to send
 * EMD virtual card data for update. Each host response is fetched through CurrentPNRSectionHelper,
 * stripped to a small set of characters with empty lines dropped, then parsed by fixed positions.
 * UpdateCyvivoEMD is the main path: it lists the EMDs, gets sign-on and currency from
 * GetCurrentSignOnPCC and GetEMDAmount, and matches each non-cash EMD to a stored card record.
 * Matches are grouped by transaction id and each group goes to CYVIVOUpdate.
 * initializeUserComponents creates the controls that resetCredentialFields writes to, so it has to
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Controls.Pnr.Helper;
using Travelport.Smartpoint.Controls.Pnr.PnrDisplayActions;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.TravelData;

namespace DorvaRen
{
    public sealed partial class Plugin : HostPlugin
    {
        #region Methods

        /// <summary>
        /// Puts every credential box back to its gray prompt text and binds a new empty funding
        /// collection to the grid. The grid is rebound because ItemsSource would otherwise still
        /// point to the old collection.
        /// </summary>
        private void resetCredentialFields()
        {
            fundingAccount.Text = "Input default funding A/c # here...";
            fundingAccountName.Text = "Input default funding A/c name here...";
            productID.Text = "Input Product ID here...";
            clientID.Text = "Input Client ID here...";
            clientSecret.Text = "Input Client Secret here...";
            keyID.Text = "Input Key ID here...";
            keySecret.Text = "Input Key Value here...";
            channel.Text = "Input Channel here...";
            serviceUri.Text = "Input Service Uri here...";

            fundingAccount.Foreground = Brushes.Gray;
            fundingAccountName.Foreground = Brushes.Gray;
            productID.Foreground = Brushes.Gray;
            clientID.Foreground = Brushes.Gray;
            clientSecret.Foreground = Brushes.Gray;
            keyID.Foreground = Brushes.Gray;
            keySecret.Foreground = Brushes.Gray;
            channel.Foreground = Brushes.Gray;
            serviceUri.Foreground = Brushes.Gray;

            // A new collection is bound here rather than the old one cleared, so any other holder
            // of the old reference keeps its rows.
            avcFund = new ObservableCollection<AVCFund>();
            gridAVCFundingAC.ItemsSource = avcFund;

        }

        /// <summary>
        /// Creates fresh controls and a fresh funding collection, and sets the three window
        /// references to null. resetCredentialFields and the grids need these fields to be
        /// non-null, so this runs before them.
        /// </summary>
        private void initializeUserComponents()
        {
            fundingAccount = new TextBox();
            fundingAccountName = new TextBox();
            productID = new TextBox();
            clientID = new TextBox();
            clientSecret = new TextBox();
            keyID = new TextBox();
            keySecret = new TextBox();
            channel = new TextBox();
            serviceUri = new TextBox();
            // AutoGenerateColumns is off, so these grids show no data until columns are added to
            // them.
            gridBlockUnload = new DataGrid { AutoGenerateColumns = false, Margin = new Thickness(5) };
            gridBlockSearch = new DataGrid { AutoGenerateColumns = false, Margin = new Thickness(5) };
            gridAVCFundingAC = new DataGrid { AutoGenerateColumns = false, Margin = new Thickness(5) };
            avcFund = new ObservableCollection<AVCFund>();
            gridAVCFundingAC.ItemsSource = avcFund;
            tmuWindow = null;
            fopWindow = null;
            unlWindow = null;
        }

        /// <summary>
        /// Runs the additional-services display for the open booking and sums the amounts of rows
        /// whose tax code is CD. The currency goes back through the ref argument. It is set from
        /// the last row with more than five columns, even when that row's code is not CD, and stays
        /// unchanged when no row qualifies. On any failure the total reached so far is returned,
        /// which is 0.0 if nothing parsed.
        /// </summary>
        private double GetEMDAmount(ref string emdCurrency)
        {
            var fareCalcAmount = 0.0;
            var Response = new string[] { };
            try
            {
                Span executeSpan = new Span();
                PnrViewerControl pnr = UIHelper.Instance.CurrentPnrViewerControl;
                AdditionalServiceDataDisplayAction paymentDisplayAction = new AdditionalServiceDataDisplayAction(Gds.Galileo, "*DAS");
                paymentDisplayAction.CurrentBookingFile = pnr.BookingFile;
                paymentDisplayAction.CurrentGds = Gds.Galileo;
                paymentDisplayAction.PnrSpanControl = executeSpan;
                paymentDisplayAction.Command = "*DAS";
                // Submitting runs the display command, and the output is then read back through
                // GetDasResponse rather than from this call.
                paymentDisplayAction.Submit(pnr.BookingFile, executeSpan, null);
                Response = CurrentPNRSectionHelper.GetDasResponse()?.ToArray() ?? new string[] { };
                var cleanedResponse = new string[Response.Length];
                for (int k = 0; k < Response.Length; k++)
                {
                    // Keeps letters, digits, whitespace and dots. Lines that end up empty stay
                    // null and are removed by the FindAll below.
                    string updString = (new string((Response[k].Trim()).Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '.').ToArray()));
                    if (!String.IsNullOrEmpty(updString))
                    {
                        cleanedResponse[k] = updString;
                    }
                }
                Response = Array.FindAll(cleanedResponse, item => !String.IsNullOrEmpty(item));
                // When nothing is present the first line carries the "no additional services"
                // message, and the total stays 0.
                if (Response != null && Response?.Length > 0 && !(Response[0].ToUpper() == "NO ADDITIONAL SERVICES TO DISPLAY" || Response[0].ToUpper().Contains("NO ADDITIONAL SERVICES")))
                {
                    // Parsing starts at index 3, so the first three non-empty lines are skipped as
                    // headers.
                    for (int count = 3; count < Response.Length; count++)
                    {
                        // A bad row is caught here, so the remaining rows still add to the total.
                        try
                        {
                            // Runs of spaces produce empty tokens when split, and the next line
                            // drops them so the indexes count only real fields.
                            var columns = Response[count].Split(new string[] { " " }, StringSplitOptions.None);
                            columns = columns.Where(c => !string.IsNullOrEmpty(c)).ToArray();
                            // Columns are read from the right. For "1 AB CD 25.00 USD X Y" there
                            // are 7 columns: index 4 gives USD as the currency, index 3 gives
                            // 25.00 as the amount and index 2 gives CD as the code, so 25.00 is
                            // added.
                            if (columns.Length > 5)
                            {
                                emdCurrency = columns[columns.Length - 3];
                                var TaxAmount = columns[columns.Length - 4].Trim();
                                var TaxCode = columns[columns.Length - 5];
                                if (TaxCode.ToUpper() == "CD" && !string.IsNullOrEmpty(TaxAmount))
                                {
                                    fareCalcAmount += Convert.ToDouble(TaxAmount);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            return fareCalcAmount;
        }

        /// <summary>
        /// Runs C* and returns two items: the first non-empty cleaned line, then the text after the
        /// first dot of the first line containing "NP.". The list is empty when no such line is
        /// found or reading fails, and callers check Count before indexing.
        /// </summary>
        public List<string> GetCurrentSignOnPCC()
        {
            var Response = new string[] { };
            List<string> CurrentSignOnPCC = new List<string>();
            try
            {
                Response = CurrentPNRSectionHelper.GetCommandResponse("C*")?.ToArray() ?? new string[] { };
                var cleanedResponse = new string[Response.Length];
                for (int k = 0; k < Response.Length; k++)
                {
                    // Unlike the other cleanups, '*' and '/' are kept here along with letters,
                    // digits, whitespace and dots.
                    string updString = (new string((Response[k].Trim()).Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '.' || c == '*' || c == '/').ToArray()));
                    if (!String.IsNullOrEmpty(updString))
                    {
                        cleanedResponse[k] = updString;
                    }
                }
                Response = Array.FindAll(cleanedResponse, item => !String.IsNullOrEmpty(item));
                var LoggedSellingAgent = Response[0];
                var LoggedSellingAgentPcc = Response.FirstOrDefault(amount => amount.Contains("NP."));
                // For example, "NP.ABC1" gives "ABC1". Only the segment after the first dot is
                // kept, so "NP.ABC1.X" also gives "ABC1".
                LoggedSellingAgentPcc = LoggedSellingAgentPcc?.Split('.')[1];
                if (LoggedSellingAgentPcc == null) return CurrentSignOnPCC;
                CurrentSignOnPCC.Add(LoggedSellingAgent);
                CurrentSignOnPCC.Add(LoggedSellingAgentPcc);
            }
            catch (Exception e)
            {

            }
            return CurrentSignOnPCC;
        }

        /// <summary>
        /// Returns the EMD list keyed by item number, and as a side effect sends matched card data
        /// for update. Each item is a four-line block that starts at the line containing "n.", with
        /// n counting up from 1. A failure outside the per-line parsing shows a message box and
        /// returns the items parsed so far.
        /// </summary>
        private Dictionary<int, List<string>> UpdateCyvivoEMD(string PNR)
        {
            var Response = new string[] { };
            var FoPResponse = new string[] { };
            List<string> cardDetails = new List<string>();
            Dictionary<int, List<string>> KeyValues = new Dictionary<int, List<string>>();
            Dictionary<long, CYVIVOUpdate> AVCAPISOUpdates = new Dictionary<long, CYVIVOUpdate>();
            try
            {
                Response = CurrentPNRSectionHelper.GetCommandResponse("EMDL")?.ToArray() ?? new string[] { };
                var cleanedResponse = new string[Response.Length];
                for (int k = 0; k < Response.Length; k++)
                {
                    string updString = (new string((Response[k].Trim()).Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '.').ToArray()));
                    if (!String.IsNullOrEmpty(updString))
                    {
                        cleanedResponse[k] = updString;
                    }
                }
                Response = Array.FindAll(cleanedResponse, item => !String.IsNullOrEmpty(item));

                if (Response != null && Response?.Length > 0 && !(Response[0].ToUpper() == "NO ADDITIONAL SERVICES TO DISPLAY" || Response[0].ToUpper().Contains("NO ADDITIONAL SERVICES")))
                {
                    int number = 1;
                    for (int count = 0; count < Response.Length; count++)
                    {
                        try
                        {
                            // Only the next expected number is matched. A line containing "1."
                            // opens item 1 and is copied with the following three lines, then the
                            // search looks for "2.".
                            if (Response[count].Contains(number.ToString() + "."))
                            {
                                for (int c = count; c < count + 4; c++)
                                {
                                    cardDetails.Add(Response[c]);
                                }
                                KeyValues.Add(number, cardDetails);
                                cardDetails = new List<string>();
                                // Adding 3 here, plus the loop's own increment, moves past the
                                // four-line block to the line after it.
                                count += 3;
                                number++;
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }

                // Sign-on PCC and currency come from host responses first and fall back to the
                // host settings when those are missing.
                PnrViewerControl pnr = UIHelper.Instance.CurrentPnrViewerControl;
                var currentSignOnPCC = GetCurrentSignOnPCC();
                string ticketingCurrency = null;
                // The return value is ignored, and only the currency set through ref is used.
                GetEMDAmount(ref ticketingCurrency);
                var hostSettings = ((SmartpointUserControl)pnr.DataContext).Connection.HostUserSettings;
                var IsoCountryCode = hostSettings.CurrentAgencyInformation.IsoCountryCode;
                var CreatorSignOn = pnr.BookingFile.CurrentAgencySignOnIdentifier;
                // GetCurrentSignOnPCC returns either nothing or two items, so index 1 holds the
                // PCC whenever Count is above zero.
                var CreatorSignOnPcc = (currentSignOnPCC != null && currentSignOnPCC.Count > 0) ? currentSignOnPCC[1] : hostSettings.CurrentPcc;
                var TicketingCurrency = ticketingCurrency ?? hostSettings.CurrentAgencyInformation.AAAandAATInformation.AatCurrency.Code;
                var GetCYVIVOCredentialsData = new CredentialsDTO();
                List<VirtualCardResponseDetails> payloadLists = new List<VirtualCardResponseDetails>() { };
                List<AVCUpdate> avcUpdate = new List<AVCUpdate>();

                // The keys run from 1 to Count, so EMDHn is issued for each listed item in order,
                // and KeyValues[count + 1] is that item's block.
                for (int count = 0; count < KeyValues.Count; count++)
                {
                    Response = CurrentPNRSectionHelper.GetCommandResponse("EMDH" + (count + 1))?.ToArray() ?? new string[] { };
                    cleanedResponse = new string[Response.Length];
                    for (int k = 0; k < Response.Length; k++)
                    {
                        string updString = (new string((Response[k].Trim()).Where(c => char.IsLetterOrDigit(c) || char.IsWhiteSpace(c) || c == '.').ToArray()));
                        if (!String.IsNullOrEmpty(updString))
                        {
                            cleanedResponse[k] = updString;
                        }
                    }
                    Response = Array.FindAll(cleanedResponse, item => !String.IsNullOrEmpty(item));
                    // EMDs whose cleaned FOP line is exactly "FOP   CA" are skipped, and only
                    // other payment forms go on to card matching.
                    if (!Response.Any(fop => fop == "FOP   CA"))
                    {
                        var responseSelected = KeyValues[count + 1][0];
                        var emdFields = responseSelected.Replace((count + 1) + ".", "").Trim().Split(Convert.ToChar(" "));
                        // Only the last two characters of the first field are kept as the airline,
                        // so "X12AB" becomes "AB".
                        if (emdFields[0].Length > 2)
                        {
                            emdFields[0] = emdFields[0].Substring(emdFields[0].Length - 2, 2);
                        }
                        string emdCurrency = Response.FirstOrDefault(amount => amount.Contains("AMT   ")).Replace("AMT   ", "")?.Trim();
                        // The currency is the first three characters after the AMT label.
                        emdCurrency = emdCurrency.Substring(0, 3);
                        var fopFields = Response.FirstOrDefault(amount => amount.Contains("FOP   ")).Replace("FOP   ", "")?.Trim().Split(Convert.ToChar(" "));
                        // Only the last four characters of the card number are kept, for example
                        // "1234", which are then matched with EndsWith.
                        int index = (fopFields[0].Length) - 4;
                        string cardNumber = fopFields[0];
                        cardNumber = cardNumber.Substring(index);
                        var AvailabilityDate = KeyValues[count + 1][1];
                        // Credentials are picked by sign-on PCC, sign-on ID, country code and
                        // ticketing currency. If none match, the funding id passed on is null.
                        GetCYVIVOCredentialsData = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == TicketingCurrency);
                        // Candidates are EMD card records for this PNR whose IsCyvivoUpdated is
                        // null. The first one whose account number ends with the four digits is
                        // taken.
                        var FilterCyvivoCardNumber = TransactionData.GetCYVIVOVirtualCardDetails(CreatorSignOn, CreatorSignOnPcc, GetCYVIVOCredentialsData?.FundingID).FirstOrDefault(card => card.AccountNumber.EndsWith(cardNumber) && card.FOPType == "EMD" && card.PNR == PNR && card.IsCyvivoUpdated == null);
                        var lengthOfCard = FilterCyvivoCardNumber?.AccountNumber.Length ?? 0;
                        // Pads the four digits on the left with X up to the stored account length,
                        // so a 16-character account gives twelve X followed by 1234. With no match
                        // the length is 0 and the value is unchanged.
                        cardNumber = cardNumber.PadLeft(lengthOfCard, 'X');
                        if (FilterCyvivoCardNumber != null)
                        {
                            avcUpdate.Add(new AVCUpdate { transType = "EMD", transNumber = emdFields[1], transName = AvailabilityDate, transAirLine = emdFields[0], transCardNumber = cardNumber, transSignOn = CreatorSignOn, transPCC = CreatorSignOnPcc, transactionId = FilterCyvivoCardNumber.TransactionId, currencyCode = emdCurrency, publicToken = FilterCyvivoCardNumber.PubToken, accountNumber = FilterCyvivoCardNumber.AccountNumber });
                        }
                    }
                }
                if (avcUpdate.Count > 0)
                {
                    // Several EMDs can share one card transaction, so the rows are grouped by
                    // transaction id and each group becomes one update.
                    var transactionId = avcUpdate.Select(avc => avc.transactionId).Distinct().ToList();
                    for (int counter = 0; counter < transactionId.Count; counter++)
                    {
                        var avcUpdateFilter = avcUpdate.Where(avc => avc.transactionId == transactionId[counter]).ToList();
                        var TransNumber = avcUpdateFilter.Select(avc => avc.transNumber).Distinct().ToList();
                        var TransName = avcUpdateFilter.Select(avc => avc.transName).Distinct().ToList();
                        var TransAirLine = avcUpdateFilter.Select(avc => avc.transAirLine).Distinct().ToList();
                        var TransCardNumber = avcUpdateFilter.Select(avc => avc.transCardNumber).Distinct().ToList();
                        var TransPCC = avcUpdateFilter.Select(avc => avc.transPCC).Distinct().ToList();
                        // Within each group, list fields collect the distinct values from all of
                        // its EMDs, and single-value fields take the first distinct value.
                        AVCAPISOUpdates.Add(transactionId[counter], new CYVIVOUpdate
                        {
                            transactionId = transactionId[counter],
                            transType = "EMD",
                            currencyCode = avcUpdateFilter.Select(avc => avc.currencyCode).Distinct().FirstOrDefault(),
                            transNumber = TransNumber,
                            transName = TransName,
                            transCardNumber = TransCardNumber,
                            transSignOn = avcUpdateFilter.Select(avc => avc.transSignOn).Distinct().FirstOrDefault(),
                            transPCC = TransPCC,
                            transAirLine = TransAirLine,
                            publicToken = avcUpdateFilter.Select(avc => avc.publicToken).Distinct().FirstOrDefault(),
                            accountNumber = avcUpdateFilter.Select(avc => avc.accountNumber).Distinct().FirstOrDefault()
                        });
                    }
                    foreach (KeyValuePair<long, CYVIVOUpdate> cyvivoData in AVCAPISOUpdates)
                    {
                        // Each grouped record is sent together with the booking control and the
                        // PNR.
                        CYVIVOUpdate(pnr, cyvivoData.Value, PNR);
                    }
                }
            }
            catch(Exception e)
            {
                // A failure here stops the rest of the work for this call, but KeyValues is still
                // returned below.
                UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "CYVIVO update of the EMD virtual cards failed: " + e.Message }, MessageBoxImage.Error);
            }
            return KeyValues;
        }

        #endregion
    }
}
