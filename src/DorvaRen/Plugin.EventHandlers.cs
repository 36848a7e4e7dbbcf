/*
 * Reads the host's "*FF" command output for the current booking and splits it into numbered
 * blocks. Each block's masked card line is matched to a stored ticket virtual card, and the
 * block's ticket lines, grouped by transaction id, go on through CYVIVOUpdate. The remaining
 * handlers serve the plugin's grids and settings: confirming and unloading a virtual card, adding
 * and removing funding-account rows, disabling grid rows of cards already marked updated, and
 * walking the visual tree to reach a row's button. The settings text boxes share one placeholder
 * pattern whose strings AddFundingId also compares, so those strings must stay in step.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.XPath;
using System.Xml.Linq;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.UI;

using Travelport.MvvmHelper;
using System.Data;
using Travelport.Smartpoint.Controls.Pnr.Helper;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Diagnostics.Eventing.Reader;

namespace DorvaRen
{
    public sealed partial class Plugin : HostPlugin
    {
        /// <summary>
        /// Parses the "*FF" response into blocks, then for each block reads "*FF&lt;n&gt;", finds
        /// the masked card line, looks up a matching ticket virtual card for this PNR and collects
        /// that block's ticket lines. Collected entries are grouped by transaction id and each
        /// group is passed to CYVIVOUpdate. Returns the block dictionary keyed 1, 2, 3 and so on;
        /// on any exception an error box is shown and the blocks parsed so far are still returned.
        /// </summary>
        private Dictionary<int, List<string>> UpdateCyvivoFF(string PNR)
        {
            string[] itemSet = null;
            List<string> Items = new List<string>();
            Dictionary<int, List<string>> CYVIVO_Lines = new Dictionary<int, List<string>>();
            Dictionary<long, CYVIVOUpdate> groupedByTransId = new Dictionary<long, CYVIVOUpdate>();
            try
            {
                // A null response becomes an empty array, so the loops below simply do nothing.
                itemSet = CurrentPNRSectionHelper.GetCommandResponse("*FF")?.ToArray() ?? new string[0];
                string[] CyvivoFF = new string[itemSet.Length];

                for (int i = 0; i < itemSet.Length; i++)
                {
                    // Keeps only letters, digits, whitespace and '.', so '/' and '*' are gone from
                    // the block lines; the per-block pass below also keeps '/' and '*' because it
                    // splits the card line on them.
                    string actualItem = new string(itemSet[i].Trim().Where(c => Char.IsLetterOrDigit(c) || Char.IsWhiteSpace(c) || c == '.').ToArray());
                    if (!string.IsNullOrEmpty(actualItem))
                        CyvivoFF[i] = actualItem;
                }

                // Lines that cleaned down to nothing stay null in the array and are dropped here,
                // so the indexes below run over real lines only.
                CyvivoFF = Array.FindAll(CyvivoFF, item => !string.IsNullOrEmpty(item));

                // The two text checks stop parsing when the host reports no services; the block
                // dictionary then stays empty and no per-block command is issued.
                if (CyvivoFF != null && CyvivoFF.Length != 0 && CyvivoFF[0].ToUpper() != "NO ADDITIONAL SERVICES TO DISPLAY" && !CyvivoFF[0].ToUpper().Contains("NO ADDITIONAL SERVICES"))
                {
                    // Counter is the block number being looked for; a block starts at a line
                    // containing "FQ" plus Counter and runs up to, not including, the line
                    // containing the next number.
                    int Counter = 1;
                    for (int i = 0; i < CyvivoFF.Length; i++)
                    {
                        try
                        {
                            if (CyvivoFF[i].Contains("FQ" + Counter))
                            {
                                for (int j = i; j < CyvivoFF.Length; j++)
                                {
                                    if (CyvivoFF[j].Contains("FQ" + (Counter + 1)))
                                    {
                                        // Setting i to j - 1 lets the outer loop's increment land
                                        // exactly on the next "FQ" line, so that line is tested
                                        // again with Counter already raised. Example: lines "FQ1
                                        // A", "x", "FQ2 B", "y" give block 1 = ["FQ1 A", "x"] and
                                        // block 2 = ["FQ2 B", "y"].
                                        i = j - 1;
                                        break;
                                    }
                                    Items.Add(CyvivoFF[j]);
                                    // When a block reaches the last line, i moves to the end so
                                    // the outer loop stops instead of rescanning lines already
                                    // consumed.
                                    if ((j + 1) == CyvivoFF.Length)
                                        i = j;
                                }
                                CYVIVO_Lines.Add(Counter, Items);
                                Items = new List<string>();
                                Counter++;
                            }
                        }
                        catch (Exception ex) { }
                    }
                }

                UIHelper uiHelper = UIHelper.Instance;
                PnrViewerControl pnrViewerControl = uiHelper.CurrentPnrViewerControl;
                List<string> currentSignOnInformation = GetCurrentSignOnPCC();
                HostUserSettings userSettings = ((SmartpointUserControl)pnrViewerControl.DataContext).Connection.HostUserSettings;
                string IsoCountryCode = userSettings.CurrentAgencyInformation.IsoCountryCode;
                string CreatorSignOn = pnrViewerControl.BookingFile.CurrentAgencySignOnIdentifier;
                // Uses the second entry of the sign-on list when the list has entries, otherwise
                // the PCC from user settings.
                string CreatorSignOnPcc = currentSignOnInformation != null && currentSignOnInformation.Count > 0 ? currentSignOnInformation[1] : userSettings.CurrentPcc;
                // Agency default; replaced per block once a currency is read from that block's
                // lines.
                string TicketingCurrency = userSettings.CurrentAgencyInformation.AAAandAATInformation.AatCurrency.Code;
                var credentialsDTO = new CredentialsDTO();
                var Update = new List<AVCUpdate>();
                // Block keys run from 1 to Count without gaps because Counter only rises by one,
                // so i + 1 serves both as the "*FF" command number and as the dictionary key.
                for (int i = 0; i < CYVIVO_Lines.Count; i++)
                {
                    itemSet = CurrentPNRSectionHelper.GetCommandResponse("*FF" + (i + 1))?.ToArray() ?? new string[0];
                    //Split again for fare info
                    CyvivoFF = new string[itemSet.Length];

                    for (int j = 0; j < itemSet.Length; j++)
                    {
                        string actualItem = new string(itemSet[j].Trim().Where(c => Char.IsLetterOrDigit(c) || Char.IsWhiteSpace(c) || c == '.' || c == '/' || c == '*').ToArray());
                        if (!string.IsNullOrEmpty(actualItem))
                            CyvivoFF[j] = actualItem;
                    }

                    CyvivoFF = Array.FindAll(CyvivoFF, item => !string.IsNullOrEmpty(item));

                    // Only the first line carrying the "XXXXXX" mask is used; a block without such
                    // a line adds nothing.
                    var maskedVCN = CyvivoFF.FirstOrDefault(vcn => vcn.Contains("XXXXXX"));
                    string cardNumber = "";
                    string TransSignOn = "";
                    string TransAirLine = "";
                    string TransPCC = "";
                    string currencyCode = null;
                    if (!string.IsNullOrEmpty(maskedVCN))

                    {
                        // The card line is read from its last three '/'-separated parts: card
                        // (text before any '*'), airline, PCC. Example: "AB
                        // 1234XXXXXX5678*12/YAB/PC1" gives card "5678", airline "YAB" and PCC
                        // "PC1".
                        var Split = maskedVCN.Split(Convert.ToChar('/'));
                        var StarCardNumber = Split[Split.Length - 3].Split(Convert.ToChar('*'))[0];
                        int startIndex = StarCardNumber.Length - 4;
                        cardNumber = StarCardNumber.Substring(startIndex); //Card Number Last 4 Digits
                        if (!string.IsNullOrEmpty(cardNumber))
                        {
                            var CYVIVO = CYVIVO_Lines[i + 1];//Last Signon ID Line
                            // The sign-on kept is the last space-separated token of the block's
                            // first ("FQ") line.
                            TransSignOn = CYVIVO[0].Split(Convert.ToChar(' ')).Where(sign => !string.IsNullOrEmpty(sign)).ToArray().Last();
                            TransAirLine = Split[Split.Length - 2];
                            // Longer airline parts keep only their last two characters, e.g. "YAB"
                            // becomes "AB".
                            if (TransAirLine.Length > 2)
                                TransAirLine = TransAirLine.Substring(TransAirLine.Length - 2, 2);
                            TransPCC = Split[Split.Length - 1];
                            // The currency is the first three characters of the token after "TOT",
                            // e.g. "TOT USD250.00" gives "USD".
                            string[] fareInfo = CyvivoFF.FirstOrDefault(vcn => vcn.Contains("TOT")).Split(Convert.ToChar(' ')).Where(fare => !string.IsNullOrEmpty(fare)).ToArray();//TOT
                            if (fareInfo.Any(fare => fare == "TOT"))
                            {
                                int currencyIndex = Array.IndexOf(fareInfo, "TOT");
                                currencyCode = fareInfo[currencyIndex + 1].Substring(0, 3);
                            }
                            else
                            {
                                // Fallback: on the "FARE" line, if an "EQU" token is present, the
                                // fourth token's first three characters are taken; if neither case
                                // applies currencyCode stays null.
                                fareInfo = CyvivoFF.FirstOrDefault(vcn => vcn.Contains("FARE")).Split(Convert.ToChar(' ')).Where(fare => !string.IsNullOrEmpty(fare)).ToArray();//FARE & EQU
                                if (fareInfo.Any(fare => fare == "EQU"))
                                {
                                    currencyCode = fareInfo[3].Substring(0, 3);
                                }
                            }
                            // A null currency falls back to the agency AAT currency for the
                            // credential match, while the AVCUpdate entries keep the null
                            // currencyCode.
                            TicketingCurrency = currencyCode ?? userSettings.CurrentAgencyInformation.AAAandAATInformation.AatCurrency.Code;
                            // Credentials must match the creator's PCC, sign-on id, country code
                            // and ticketing currency; with no match the funding id passed on is
                            // null.
                            credentialsDTO = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == TicketingCurrency);
                            // The card must end with the same last four digits, be a "TICKET" card
                            // for this PNR and not yet be marked as updated, so cards already
                            // updated are not picked again.
                            var Response = TransactionData.GetCYVIVOVirtualCardDetails(CreatorSignOn, CreatorSignOnPcc, credentialsDTO?.FundingID)?.FirstOrDefault(card =>
                            card.AccountNumber.EndsWith(cardNumber) && card.FOPType == "TICKET" && card.PNR == PNR && card.IsCyvivoUpdated == null);

                            if (Response != null)
                            {
                                int Length = Response.AccountNumber.Length;
                                // Rebuilds a masked number of the stored account's length, e.g.
                                // "5678" against a 16-character account becomes twelve 'X'
                                // characters followed by "5678".
                                cardNumber = cardNumber.PadLeft(Length, 'X'); //Card Number Padd With X..
                                // The first two lines of the block are skipped; each later line is
                                // read as a ticket line with the name in tokens 1 and 2 and the
                                // number as the last token.
                                for (int j = 2; j < CYVIVO.Count; j++)
                                {
                                    string[] cyvivoTran = CYVIVO[j].Split(Convert.ToChar(' ')).Where(sign => !string.IsNullOrEmpty(sign)).ToArray();
                                    string transName = cyvivoTran[1] + " " + cyvivoTran[2];
                                    string transNumber = cyvivoTran[cyvivoTran.Length - 1];
                                    // Only whole-number tokens without a '.' are kept, so amount
                                    // lines such as "250.00" add nothing. Example: "1 SMITH JOHN
                                    // 0161234567890" gives name "SMITH JOHN" and number
                                    // "0161234567890".
                                    if (Decimal.TryParse(transNumber, out decimal TNumber) && TNumber == Math.Floor(TNumber) && !transNumber.Contains("."))
                                        Update.Add(new AVCUpdate() { transType = "TICKET", transNumber = transNumber, transName = transName, transAirLine = TransAirLine, transCardNumber = cardNumber, transSignOn = TransSignOn, transPCC = TransPCC, transactionId = Response.TransactionId, currencyCode = currencyCode, publicToken = Response.PubToken, accountNumber = Response.AccountNumber });
                                }
                            }
                        }
                    }
                }
                if (Update.Count > 0)
                {
                    // One CYVIVOUpdate is built per distinct transaction id, so ticket lines from
                    // several blocks that matched the same card are merged.
                    List<long> transactionId = Update.Select(avc => avc.transactionId).Distinct().ToList();
                    for(int i = 0; i < transactionId.Count; i++)
                    {
                        List<AVCUpdate> result = Update.Where(avc => avc.transactionId == transactionId[i]).ToList();
                        List<string> transNumber = result.Select(avc => avc.transNumber).Distinct().ToList();
                        List<string> transName = result.Select(avc => avc.transName).Distinct().ToList();
                        List<string> transAirLine = result.Select(avc => avc.transAirLine).Distinct().ToList();
                        List<string> transCardNumber = result.Select(avc => avc.transCardNumber).Distinct().ToList();
                        List<string> transPCC = result.Select(avc => avc.transPCC).Distinct().ToList();
                        // List fields keep every distinct value of the group, while the
                        // single-value fields take the first distinct value found.
                        groupedByTransId.Add(transactionId[i], new CYVIVOUpdate() { 
                            transactionId = transactionId[i],
                            transType = "TICKET", 
                            currencyCode = result.Select(avc => avc.currencyCode).Distinct().FirstOrDefault(),
                            transNumber = transNumber, 
                            transName = transName, 
                            transCardNumber = transCardNumber, 
                            transSignOn = result.Select(avc => avc.transSignOn).Distinct().FirstOrDefault(), 
                            transPCC = transPCC, 
                            transAirLine = transAirLine, 
                            publicToken = result.Select(avc => avc.publicToken).Distinct().FirstOrDefault(),
                            accountNumber = result.Select(avc => avc.accountNumber).Distinct().FirstOrDefault() 
                        });
                    }

                    // Each group is sent separately; an exception in one stops the rest and is
                    // reported by the catch below.
                    foreach (KeyValuePair<long, CYVIVOUpdate> group in groupedByTransId)
                    {
                        this.CYVIVOUpdate(pnrViewerControl,group.Value,PNR);
                    }
                }

            }
            catch (Exception ex) { UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "CYVIVO update of the ticket virtual cards failed: " + ex.Message }, MessageBoxImage.Error); }
            return CYVIVO_Lines;
        }

        /// <summary>
        /// Disables the clicked row button while the selected card is unloaded; a card with a
        /// TicketingDate needs a Yes/No confirmation first.
        /// </summary>
        private void BlockAndRelease_Click(object sender, RoutedEventArgs e)
        {
            SmartCustomToolbarButton button = sender as SmartCustomToolbarButton;
            button.IsEnabled = false;
            try
            {
                VirtualCardResponseDetails selectedCard = button?.DataContext as VirtualCardResponseDetails;
                PnrViewerControl pnrViewerControl = UIHelper.Instance.CurrentPnrViewerControl;
                if (string.IsNullOrEmpty(selectedCard.TicketingDate))
                    VirtualCardUnloadAmount(pnrViewerControl, selectedCard);
                else
                {
                    // Answering No returns from inside the try, and the finally block still
                    // re-enables the button.
                    if (MessageBox.Show("The card you are trying to block has an Use-by Date:" + selectedCard.TicketingDate + ". Are you sure you want to proceed?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        VirtualCardUnloadAmount(pnrViewerControl, selectedCard);
                    else
                        return;
                }
            }
            catch (Exception ex) { ex.Source = null; }
            finally
            {
                button.IsEnabled = true;
            }
        }

        /// <summary>
        /// Adds an empty funding row only when both default-account boxes hold real text rather
        /// than their placeholder; otherwise it reports the first missing box and focuses it.
        /// </summary>
        private void AddFundingId_Click(object sender, RoutedEventArgs e)
        {
            SmartCustomToolbarButton button = sender as SmartCustomToolbarButton;
            button.IsEnabled = false;
            try
            {
                if (this.fundingAccount.Text != "Input default funding A/c # here..." && this.fundingAccountName.Text != "Input default funding A/c name here...")
                {
                    this.avcFund = this.avcFund ?? new ObservableCollection<AVCFund>();
                    this.avcFund.Add(new AVCFund() { fundingAccount = "", fundingCurrency = "", fundingAccountName = "" });
                    // Column 2 is set to 166 once the grid has more than three rows and back to
                    // 180 otherwise; RemoveFundingId applies the same rule.
                    if (this.avcFund.Count > 3)
                        gridAVCFundingAC.Columns[2].Width = 166;
                    else
                        gridAVCFundingAC.Columns[2].Width = 180;
                }
                else if (this.fundingAccount.Text == "Input default funding A/c # here...")
                {
                    UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input default funding A/c # first..." }, MessageBoxImage.Asterisk);
                    this.fundingAccount.Focus();
                }
                else if (this.fundingAccountName.Text == "Input default funding A/c name here...")
                {
                    UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input default funding A/c name first..." }, MessageBoxImage.Asterisk);
                    this.fundingAccountName.Focus();
                }
            }
            catch (Exception ex) { ex.Source = null; }
            finally
            {
                button.IsEnabled = true;
            }

        }

        /// <summary>
        /// Removes the funding row bound to the clicked button; an item not in the collection
        /// leaves it unchanged, as ObservableCollection.Remove then returns false.
        /// </summary>
        private void RemoveFundingId_Click(object sender, RoutedEventArgs e)
        {
            SmartCustomToolbarButton button = sender as SmartCustomToolbarButton;
            button.IsEnabled = false;
            try
            {
                // Creates the collection if it was never set, so Remove and Count below have an
                // object to work on.
                this.avcFund = this.avcFund ?? new ObservableCollection<AVCFund>();
                AVCFund removeFund = button?.DataContext as AVCFund;
                this.avcFund.Remove(removeFund);
                if (this.avcFund.Count > 3)
                    gridAVCFundingAC.Columns[2].Width = 166;
                else
                    gridAVCFundingAC.Columns[2].Width = 180;
            }
            catch (Exception ex) { ex.Source = null; }
            finally
            {
                button.IsEnabled = true;
            }
        }



        /// <summary>
        /// Depth-first search of the visual tree that returns the first descendant of type T in
        /// pre-order, or null when none exists; the parent itself is never tested.
        /// </summary>
        T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                DependencyObject v = VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Same depth-first search as GetVisualChild; FindButtonInRow uses both.
        /// </summary>
        T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Scan display subtree for references of desired kind.
            // Search its first-level children.
            T child = default(T);
            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                DependencyObject v = VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                    child = FindVisualChild<T>(v);
                if (child != null)
                    break;
            }
            return child;
        }
        /// <summary>
        /// Returns the cell container at columnIndex, or null when the row has no cells presenter
        /// yet or that column has no generated container.
        /// </summary>
        private DataGridCell GetDataGridCell(DataGridRow row, int columnIndex)
        {
            var presenter = GetVisualChild<DataGridCellsPresenter>(row);
            if (presenter == null) return null;

            return presenter.ItemContainerGenerator.ContainerFromIndex(columnIndex) as DataGridCell;
        }
        /// <summary>
        /// Looks only in the cell at column index 7, so moving the button column means changing
        /// that index.
        /// </summary>
        private SmartCustomToolbarButton FindButtonInRow(DataGridRow row)
        {
            var VCPresenter = GetVisualChild<DataGridCellsPresenter>(row);
            if (VCPresenter == null) return null;

            var buttonCell = GetDataGridCell(row, 7); // Column index of the button column
            if (buttonCell == null) return null;

            return FindVisualChild<SmartCustomToolbarButton>(buttonCell);
        }

        /// <summary>
        /// Rows whose card already has IsCyvivoUpdated set are disabled, which also blocks their
        /// buttons; the else branch sets IsEnabled back so each loaded row reflects its current
        /// item.
        /// </summary>
        private void gridBlockUnload_LoadingRow(object sender, DataGridRowEventArgs e)
        {
            if ((e.Row.Item as VirtualCardResponseDetails).IsCyvivoUpdated != null)
                e.Row.IsEnabled = false;
            else
            {
                e.Row.IsEnabled = true;
            }
            FindButtonInRow(e.Row);
        }

        #region Funding A/C
        /// <summary>
        /// Each box in this region has three handlers sharing one placeholder string: Initialized
        /// and LostFocus put it in gray when the box is empty, GotFocus clears it and switches to
        /// black. The placeholder is real Text, so code reading these boxes, like AddFundingId,
        /// compares against the exact same string; changing one copy means changing all of them.
        /// </summary>
        private void fundingAccount_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "Input default funding A/c # here...")
            {
                textBox.Clear();
                textBox.Foreground = Brushes.Black;
            }
        }

        /// <summary>
        /// Only an empty box gets the placeholder back; whitespace-only text stays as typed.
        /// </summary>
        private void fundingAccount_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input default funding A/c # here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        /// <summary>
        /// Runs when the control is initialized, so a box that starts empty shows the placeholder
        /// before it is ever focused.
        /// </summary>
        private void fundingAccount_Initialized(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input default funding A/c # here...";
                textBox.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Account-name box, same pattern; AddFundingId checks this exact placeholder text.
        /// </summary>
        private void fundingAccountName_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "Input default funding A/c name here...")
            {
                textBox.Clear();
                textBox.Foreground = Brushes.Black;
            }
        }

        private void fundingAccountName_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input default funding A/c name here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        private void fundingAccountName_Initialized(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input default funding A/c name here...";
                textBox.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Product ID box: same placeholder pattern with its own text.
        /// </summary>
        private void productID_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "Input Product ID here...")
            {
                textBox.Clear();
                textBox.Foreground = Brushes.Black;
            }
        }

        private void productID_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Product ID here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        private void productID_Initialized(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Product ID here...";
                textBox.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Client ID box, same pattern.
        /// </summary>
        private void clientID_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "Input Client ID here...")
            {
                textBox.Clear();
                textBox.Foreground = Brushes.Black;
            }
        }

        private void clientID_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Client ID here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        private void clientID_Initialized(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Client ID here...";
                textBox.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Client Secret box, same pattern.
        /// </summary>
        private void clientSecret_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "Input Client Secret here...")
            {
                textBox.Clear();
                textBox.Foreground = Brushes.Black;
            }
        }

        private void clientSecret_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Client Secret here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        private void clientSecret_Initialized(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Client Secret here...";
                textBox.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Key ID box, same pattern.
        /// </summary>
        private void keyID_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "Input Key ID here...")
            {
                textBox.Clear();
                textBox.Foreground = Brushes.Black;
            }
        }

        private void keyID_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Key ID here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        private void keyID_Initialized(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Key ID here...";
                textBox.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Key value box; its handlers are named keySecret while the placeholder reads "Input Key
        /// Value here...".
        /// </summary>
        private void keySecret_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "Input Key Value here...")
            {
                textBox.Clear();
                textBox.Foreground = Brushes.Black;
            }
        }

        private void keySecret_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Key Value here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        private void keySecret_Initialized(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Key Value here...";
                textBox.Foreground = Brushes.Gray;
            }
        }

        /// <summary>
        /// Channel box, same pattern.
        /// </summary>
        private void channel_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Text == "Input Channel here...")
            {
                textBox.Clear();
                textBox.Foreground = Brushes.Black;
            }
        }

        private void channel_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Channel here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        private void channel_Initialized(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (string.IsNullOrEmpty(textBox.Text))
            {
                textBox.Text = "Input Channel here...";
                textBox.Foreground = Brushes.Gray;
            }
        }
        #endregion
    }
}
