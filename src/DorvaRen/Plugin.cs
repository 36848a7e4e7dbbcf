/*
 * Adds virtual-card payment support to the host's booking-file viewer. Execute only subscribes to
 * the ready event. The ready handler then loads styles, hooks terminal responses and booking-file
 * display, and runs SetAVC on the current booking. SetAVC weighs filed fares, the booking's form
 * of payment, matching airlines, stored credentials and existing card records to decide whether to
 * offer a ticket or EMD payment window; it creates those windows and their toolbar buttons when
 * first needed and sets the buttons' visibility. Each newly displayed booking resets the cached
 * windows' card pages and the airline and credential sources before SetAVC runs again. Terminal
 * entries starting with TKP or EMDI trigger EMD updates for the affected record locator.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Travelport.MvvmHelper;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Controls.Pnr.Helper;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.Smartpoint.Helpers.PNR;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.TravelData;

  

namespace DorvaRen
{
    [SmartPointPluginAttribute(Developer = "Altero Tech", Company = "Altero Tech",  Version = "11.0.0.0", Id = "{FA0AD7A1-35BD-46AB-8366-6D0EC023E389}", Build = "DorvaRen")]
    public sealed partial class Plugin : HostPlugin
    {
        System.Windows.Controls.TextBox fundingAccount = null, fundingAccountName = null;
        System.Windows.Controls.TextBox productID, clientID, clientSecret, keyID, keySecret, channel, serviceUri = null;
        System.Windows.Controls.DataGrid gridBlockUnload = null, gridBlockSearch = null, gridAVCFundingAC = null;
        /// <summary>
        /// Cached ticket and EMD payment windows. The display handler looks them up by window ID
        /// while they are null and keeps them once found.
        /// </summary>
        ISmartpointWindow tmuWindow = null, fopWindow = null, unlWindow = null;
        /// <summary>
        /// Filled once when the host becomes ready. SetAVC does not use this field; it asks
        /// GetCurrentSignOnPCC for a fresh list each time.
        /// </summary>
        List<string> SignOnPCC = null;
        ObservableCollection<AVCFund> avcFund { get; set; }
        /// <summary>
        /// Entry point. It only subscribes to the ready event, so styles, terminal hooks and
        /// toolbar buttons all wait until that event fires.
        /// </summary>
        public override void Execute()
        {
                  try {
                  CoreHelper.Instance.OnSmartpointReady += OnSmartpointReadyHandler;
                 }
                 catch (Exception)
                 {
          
                }
        }

        /// <summary>
        /// Runs for each booking file the viewer displays. It clears any card data left in the
        /// cached windows from the previous booking, resets the airline and credential sources, and
        /// then reruns SetAVC and SetUnloadAVC for the new booking.
        /// </summary>
        private void OnBookingFileDisplayedHandler(object sender, BookingFileDisplayedEventArgs e)
        {           
            try
            {                
                PnrViewerControl pnrViewer = sender as PnrViewerControl;

                tmuWindow = tmuWindow == null ? UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "tmuWindow") : tmuWindow;
                fopWindow = fopWindow == null ? UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "fopWindow") : fopWindow;

                // A DataContext of type string marks a window whose card page holds card data. The
                // context is cleared to an empty string and the page is put back to its blank
                // ticket state, where only the create-CRV button is visible.
                if (tmuWindow != null && tmuWindow.DataContext != null && tmuWindow.DataContext.GetType().Name.ToLower() == "string")
                {
                    CyvivoVirtualCard ticketingCardPage = tmuWindow.Content as CyvivoVirtualCard;

                    tmuWindow.DataContext = "";                    
                    if (ticketingCardPage != null)
                    {
                        ticketingCardPage.cardHolder.Text = "NAME  :";
                        ticketingCardPage.cardNumber.Text = "";
                        ticketingCardPage.cardExpiry.Text = "Expiry :";
                        ticketingCardPage.CreateCRVButton.Visibility = Visibility.Visible;
                        ticketingCardPage.ApplyCRVButton.Visibility = Visibility.Hidden;
                        ticketingCardPage.CreateFOPCRVButton.Visibility = Visibility.Hidden;
                        ticketingCardPage.ApplyFOPCRVButton.Visibility = Visibility.Hidden;
                        ticketingCardPage.cyvivoFundingCurrency.IsEnabled = true;

                        // SelectedIndex -1 leaves no currency selected. This is set only when the
                        // list has items.
                        if (ticketingCardPage.cyvivoFundingCurrency.HasItems)
                            ticketingCardPage.cyvivoFundingCurrency.SelectedIndex = -1;
                    }
                }

                // Same reset as above for the EMD window, except that its blank state shows only
                // the create-FOP-CRV button.
                if (fopWindow != null && fopWindow.DataContext != null && fopWindow.DataContext.GetType().Name.ToLower() == "string")
                {
                    CyvivoVirtualCard emdCardPage = fopWindow.Content as CyvivoVirtualCard;

                    fopWindow.DataContext = "";
                    if (emdCardPage != null)
                    {
                        emdCardPage.cardHolder.Text = "NAME  :";
                        emdCardPage.cardNumber.Text = "";
                        emdCardPage.cardExpiry.Text = "Expiry :";
                        emdCardPage.CreateCRVButton.Visibility = Visibility.Hidden;
                        emdCardPage.ApplyCRVButton.Visibility = Visibility.Hidden;
                        emdCardPage.CreateFOPCRVButton.Visibility = Visibility.Visible;
                        emdCardPage.ApplyFOPCRVButton.Visibility = Visibility.Hidden;
                        emdCardPage.cyvivoFundingCurrency.IsEnabled = true;

                        if (emdCardPage.cyvivoFundingCurrency.HasItems)
                            emdCardPage.cyvivoFundingCurrency.SelectedIndex = -1;
                    }
                }

                // Both sources are reset before SetAVC runs, because SetAVC reads their Value to
                // match carriers and credentials for the new booking.
                VirtualCardClient.CYVIVOAirlines.Reset();
                VirtualCardClient.CYVIVOCredentials.Reset();

                // The cached fields are passed in, so SetAVC reuses existing windows instead of
                // creating new ones.
                SetAVC(e.BookingFile, pnrViewer, tmuWindow, fopWindow);
                SetUnloadAVC(pnrViewer);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs when the host is ready. The order matters: user components and sign-on data come
        /// first, then the plugin styles are merged into the application resources, then the
        /// terminal and booking-display events are subscribed. Last, the booking already on screen
        /// is processed.
        /// </summary>
        private void OnSmartpointReadyHandler(object sender, CoreHelperEventArgs e)
        {
            try
            {
                initializeUserComponents();
                SignOnPCC = GetCurrentSignOnPCC();

                var dictionary = new ResourceDictionary();
                // A pack URI that points at Styles.xaml inside this assembly. The pages shown in
                // the payment windows can then resolve the styles from application resources.
                dictionary.Source = new Uri("pack://application:,,,/DorvaRen;component/Styles/Styles.xaml");
                Application.Current.Resources.MergedDictionaries.Add(dictionary);

                CoreHelper.Instance.TerminalCommunication.OnTerminalResponse += OnTerminalResponseHandler;
                PnrHelper.Instance.OnBookingFileDisplayed += OnBookingFileDisplayedHandler;

                PnrViewerControl pnrViewer = UIHelper.Instance.CurrentPnrViewerControl;

                VirtualCardClient.CYVIVOAirlines.Reset();
                VirtualCardClient.CYVIVOCredentials.Reset();

                // Null windows are passed here, so SetAVC creates the ticket and EMD windows and
                // their toolbar buttons if the booking qualifies.
                SetAVC(pnrViewer.BookingFile, pnrViewer, null, null);
                SetUnloadAVC(pnrViewer);
            }
            catch (Exception)
            {
            }
        }               

        private void OnTerminalPreSendHandler(object sender, TerminalEventArgs e)
        {
        }

        /// <summary>
        /// Reacts to the entry the agent just sent. A null LastEntry becomes an empty string, so
        /// the prefix checks that follow simply skip it.
        /// </summary>
        private void OnTerminalResponseHandler(object sender, TerminalEventArgs e)
        {
            string lineInput = e.Connection.LastEntry ?? "";
            
            try
            {
                if (lineInput.Length >= 3)
                {
                    // For a TKP entry, the record locator is read from the response rather than
                    // from the viewer.
                    if (lineInput.Substring(0, 3) == "TKP")
                    {
                        List<string> airlineResponse = e.TerminalResponse?.ToList();

                        if (airlineResponse != null && airlineResponse.Count > 0)
                        {
                            // Takes the first response line containing RECORD LOCATOR and splits
                            // it on '>'. For example, "RECORD LOCATOR>ABC123*" gives two parts,
                            // and the second part becomes ABC123 once '*' and '·' are removed. A
                            // line with no '>' or with more than one is ignored.
                            string[] PRRecordArray = airlineResponse.FirstOrDefault(response => response.Contains("RECORD LOCATOR"))?.Split(Convert.ToChar(">"));
                            string PRRecord = "";

                            if (PRRecordArray != null)
                            {
                                if (PRRecordArray.Length == 2)
                                {
                                    PRRecord = PRRecordArray[1].Replace("*", "").Replace("·", "");
                                }
                            }

                            // An empty locator means no usable line was found, so neither update
                            // runs.
                            if (!String.IsNullOrEmpty(PRRecord))
                            {
                                string[] bookingFileDetails = CurrentPNRSectionHelper.GetCommandResponse("*" + PRRecord)?.ToArray() ?? new string[0];

                                UpdateCyvivoEMD(PRRecord);
                                UpdateCyvivoFF(PRRecord);
                            }
                        }
                    }
                    else if (lineInput.Length >= 4 && lineInput.Substring(0, 4) == "EMDI")
                    {
                        // For EMDI the locator comes from the booking currently shown in the
                        // viewer, with a null locator passed as an empty string.
                        PnrViewerControl pnrViewer = UIHelper.Instance.CurrentPnrViewerControl;
                        string[] bookingFileDetails = CurrentPNRSectionHelper.GetCommandResponse("*" + pnrViewer.BookingFile.RecordLocator)?.ToArray() ?? new string[0];
                        UpdateCyvivoEMD(pnrViewer.BookingFile.RecordLocator ?? "");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decides whether the ticket and EMD payment options apply to the booking and shows or
        /// hides their toolbar buttons to match. Inside this method the tmuWindow and fopWindow
        /// parameters hide the fields of the same name, so assigning them here changes only the
        /// parameters, not the cached fields.
        /// </summary>
        private void SetAVC(BookingFile bf, PnrViewerControl pnrViewer, ISmartpointWindow tmuWindow, ISmartpointWindow fopWindow)
        {
            try
            {
                // The result is passed through unchanged as a gate for creating windows and for
                // the visibility of both buttons.
                bool kwt = KuwaitOnlyAccess(true);

                // With no booking or no air segments, the else branch below clears the windows and
                // collapses both buttons.
                if (bf != null && bf.AirSegments.Any())
                {
                    // emdFopExists is true when the booking already has a form of payment. apply
                    // is true when at least one filed fare has a non-null but empty payment list.
                    bool emdFopExists = pnrViewer.BookingFile.FormOfPayment != null;
                    bool apply = pnrViewer.BookingFile.FiledFares != null && pnrViewer.BookingFile.FiledFares.Any(Fare => Fare.FormOfPayments != null && Fare.FormOfPayments.Count <= 0);

                    // Keeps one carrier code per air segment whose carrier appears in the airline
                    // list, so duplicates are counted. Segments on KU, KU and EK, with only KU
                    // listed, give a count of 2.
                    List<string> validatingCarriers = pnrViewer.BookingFile.AirSegments.Select(Segment => Segment.Carrier.Code).ToList().Where(carrier => VirtualCardClient.CYVIVOAirlines.Value.Any(airline => airline.Code == carrier)).ToList() ?? new List<string>();
                    
                    if (pnrViewer.BookingFile != null && pnrViewer.BookingFile.RecordLocator != null)
                    {
                        // The card windows are set up only when fare data exists, at least one
                        // carrier matched, and kwt is true.
                        if (pnrViewer.BookingFile.FareDataExistsInd && validatingCarriers.Count > 0 && kwt)
                        {
                            try
                            {
                                // This runs in its own try, so a failed EMD update does not stop
                                // the rest of the setup.
                                if (pnrViewer.BookingFile.PnrbfTicketExists && pnrViewer.BookingFile.IsElectronicMiscDocListExists)
                                {
                                    UpdateCyvivoEMD(pnrViewer.BookingFile.RecordLocator);
                                }                                
                            }
                            catch (Exception)
                            {
                            }

                            List<string> CurrentSignOnPCC = GetCurrentSignOnPCC();
                            HostUserSettings settings = ((SmartpointUserControl)pnrViewer.DataContext).Connection.HostUserSettings;

                            string IsoCountryCode = settings.CurrentAgencyInformation.IsoCountryCode;
                            string CreatorSignOn = pnrViewer.BookingFile.CurrentAgencySignOnIdentifier;
                            // When a sign-on list is present, index 1 is used as the PCC and index
                            // 0 as the agency. Without one, the values fall back to the host
                            // settings' current PCC and the booking's owning agency name.
                            string CreatorSignOnPcc = CurrentSignOnPCC != null && CurrentSignOnPCC.Count > 0 ? CurrentSignOnPCC[1] : settings.CurrentPcc;
                            string CreatorSignOnAgency = CurrentSignOnPCC != null && CurrentSignOnPCC.Count > 0 ? CurrentSignOnPCC[0] : pnrViewer.BookingFile.OwningAgencyName;
                            string TicketingCurrency = settings.CurrentAgencyInformation.AAAandAATInformation.AatCurrency.Code;

                            CredentialsDTO currentCredentials = null;
                            List<VirtualCardResponseDetails> virtualCardResponseDetails = null;

                            // An existing EMD payment is checked against the recorded card.
                            // Credentials must match the PCC, sign-on, country and the EMD's own
                            // currency, and the card must be an EMD card for this PNR that has a
                            // ticketing date.
                            if (emdFopExists)
                            {
                                string emdCurrency = "";
                                double ticketAmount = GetEMDAmount(ref emdCurrency);

                                currentCredentials = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == emdCurrency);
                                virtualCardResponseDetails = TransactionData.GetCYVIVOVirtualCardDetails(CreatorSignOn, CreatorSignOnPcc, currentCredentials?.FundingID);
                                
                                VirtualCardResponseDetails VirtualCardResponse = virtualCardResponseDetails != null ? virtualCardResponseDetails.FirstOrDefault(card => card.FOPType == "EMD" && card.PNR == pnrViewer.BookingFile.RecordLocator && !String.IsNullOrEmpty(card.TicketingDate)) : null;
                                VirtualCardResponse = VirtualCardResponse ?? new VirtualCardResponseDetails();
                                double bookingAmount = VirtualCardResponse.Amount;

                                // A rise is acted on only when both amounts are positive. For
                                // example, an EMD of 150 against a card of 120 clears
                                // emdFopExists, sends the two host entries in order and runs the
                                // unload for the recorded card. Equal amounts, or a missing card
                                // whose amount is 0, change nothing.
                                if (ticketAmount > 0 && bookingAmount > 0 && ticketAmount > bookingAmount)
                                {
                                    emdFopExists = false;
                                    CoreHelper.Instance.SendHostCommand("F.@", UIHelper.Instance.CurrentTEControl, true);
                                    CoreHelper.Instance.SendHostCommand("R.GP+ER", UIHelper.Instance.CurrentTEControl, true);
                                    VirtualCardUnloadAmount(pnrViewer, VirtualCardResponse);
                                }
                            }

                            // Without a fare missing its payment, the ticket option is still
                            // offered when the filed-fare total exceeds what the ticket cards for
                            // this PNR already hold. The card list is fetched only if the EMD step
                            // above did not already fetch it.
                            if (!apply)
                            {
                                double totalFiledFarePrice = 0; double bookingAmount = 0;

                                currentCredentials = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == TicketingCurrency);
                                virtualCardResponseDetails = virtualCardResponseDetails ?? TransactionData.GetCYVIVOVirtualCardDetails(CreatorSignOn, CreatorSignOnPcc, currentCredentials?.FundingID);
                                List<VirtualCardResponseDetails> eachVirtualCardResponseDetails = virtualCardResponseDetails != null ? virtualCardResponseDetails.Where(card => card.FOPType == "TICKET" && card.PNR == pnrViewer.BookingFile.RecordLocator).ToList() : null;
                                eachVirtualCardResponseDetails = eachVirtualCardResponseDetails ?? new List<VirtualCardResponseDetails>();

                                bookingAmount = eachVirtualCardResponseDetails.Sum(card => card.Amount);
                                for (int fFareIndex = 0; fFareIndex < pnrViewer.BookingFile.FiledFares.Count; fFareIndex++)
                                {
                                    // A filed fare is counted when its payment list is null or
                                    // empty, or when its first payment is not cash.
                                    if (pnrViewer.BookingFile.FiledFares[fFareIndex].FormOfPayments == null || (pnrViewer.BookingFile.FiledFares[fFareIndex].FormOfPayments != null && pnrViewer.BookingFile.FiledFares[fFareIndex].FormOfPayments.Count <= 0) || (pnrViewer.BookingFile.FiledFares[fFareIndex].FormOfPayments != null && pnrViewer.BookingFile.FiledFares[fFareIndex].FormOfPayments.Count > 0 && pnrViewer.BookingFile.FiledFares[fFareIndex].FormOfPayments.FirstOrDefault().TypeOfPayment != TypeOfPayment.Cash))
                                    {
                                        for (int fareIndex = 0; fareIndex < pnrViewer.BookingFile.FiledFares[fFareIndex].Fares.Count; fareIndex++)
                                        {
                                            // Each fare adds its passenger count times its total
                                            // amount. For example, 2 passengers at 100 plus 1 at
                                            // 80 gives 280; with cards summing to 250, apply
                                            // becomes true.
                                            totalFiledFarePrice += (pnrViewer.BookingFile.FiledFares[fFareIndex].Fares[fareIndex].Passengers.Count * pnrViewer.BookingFile.FiledFares[fFareIndex].Fares[fareIndex].TotalAmount);
                                        }
                                    }
                                }
                                   
                                if (totalFiledFarePrice > 0 && bookingAmount > 0 && totalFiledFarePrice  > bookingAmount)
                                {
                                    apply = true;
                                }
                            }
                            
                            // A ticket window is created only when none was passed in, which
                            // happens on the ready path.
                            if (apply && tmuWindow == null)
                            {
                                CyvivoVirtualCard ticketingCardPage = new CyvivoVirtualCard();
                                ticketingCardPage.CreateFOPCRVButton.Visibility = Visibility.Hidden;
                                ticketingCardPage.ApplyFOPCRVButton.Visibility = Visibility.Hidden;

                                tmuWindow = tmuWindow ?? UIHelper.Instance.CreateNewSmartpointWindow("tmuWindow");
                                tmuWindow.Title = pnrViewer.BookingFile.RecordLocator + ":" + pnrViewer.BookingFile.Passengers.FirstOrDefault(adult => adult.PassengerNumber == 1 && adult.PassengerType == PassengerType.ADULT)?.FullName + "(TICKET FORM OF PAYMENT)";
                                tmuWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                // Closing is cancelled and the window only hides, so the same
                                // window instance can be shown again from its toolbar button.
                                tmuWindow.Closing += new CancelEventHandler((o, arg) => { arg.Cancel = true; ((ISmartpointWindow)o).Hide(); });
                                tmuWindow.Width = 551;
                                tmuWindow.Height = 314;
                                tmuWindow.WindowStyle = WindowStyle.None;
                                tmuWindow.BorderThickness = new Thickness() { Top = 0, Bottom = 0, Left = 0, Right = 0 };
                                tmuWindow.ResizeMode = ResizeMode.NoResize;
                                tmuWindow.Content = ticketingCardPage;

                                ToolbarButton cardIcon = new ToolbarButton();
                                // The command captures the agency and sign-on values computed
                                // above, so a later click uses the data from the booking that
                                // created the button.
                                cardIcon.Command = new RelayCommand(o => { InitAVC(IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, CreatorSignOnAgency, TicketingCurrency, tmuWindow); });
                                cardIcon.ToolTip = "Ticket FOP";
                                // The name TicketFOP is how the visibility code below finds this
                                // button again.
                                cardIcon.Name = "TicketFOP";
                                cardIcon.Width = 80;
                                cardIcon.Height = 60;

                                pnrViewer.PnrContextualToolbar.Add(cardIcon);
                            }

                            // An EMD window is created when the booking has no form of payment, or
                            // after a rise in the EMD amount cleared the flag, and no window was
                            // passed in.
                            if (!emdFopExists && fopWindow == null)
                            {
                                CyvivoVirtualCard emdCardPage = new CyvivoVirtualCard();
                                emdCardPage.CreateCRVButton.Visibility = Visibility.Hidden;
                                emdCardPage.ApplyCRVButton.Visibility = Visibility.Hidden;

                                fopWindow = fopWindow ?? UIHelper.Instance.CreateNewSmartpointWindow("fopWindow");
                                fopWindow.Title = pnrViewer.BookingFile.RecordLocator + ":" + pnrViewer.BookingFile.Passengers.FirstOrDefault(adult => adult.PassengerNumber == 1 && adult.PassengerType == PassengerType.ADULT)?.FullName + "(EMD FORM OF PAYMENT)";
                                fopWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                fopWindow.Closing += new CancelEventHandler((o, arg) => { arg.Cancel = true; ((ISmartpointWindow)o).Hide(); });
                                fopWindow.Width = 551;
                                fopWindow.Height = 314;
                                fopWindow.WindowStyle = WindowStyle.None;
                                fopWindow.BorderThickness = new Thickness() { Top = 0, Bottom = 0, Left = 0, Right = 0 };
                                fopWindow.ResizeMode = ResizeMode.NoResize;
                                fopWindow.Content = emdCardPage;

                                ToolbarFOPButton emdIcon = new ToolbarFOPButton();
                                // Same as the ticket button, but InitAVC receives the EMD window.
                                emdIcon.Command = new RelayCommand(o => { InitAVC(IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, CreatorSignOnAgency, TicketingCurrency, fopWindow); });
                                emdIcon.ToolTip = "EMD FOP";
                                emdIcon.Name = "EMDFOP";
                                emdIcon.Width = 80;
                                emdIcon.Height = 60;

                                pnrViewer.PnrContextualToolbar.Add(emdIcon);
                            }

                            // Runs whenever a ticket window exists, including one created just
                            // above. The window gets a new blank ticket page each time this point
                            // is reached.
                            if (apply && tmuWindow != null)
                            {
                                CyvivoVirtualCard ticketingCardPage = new CyvivoVirtualCard();
                                ticketingCardPage.CreateFOPCRVButton.Visibility = Visibility.Hidden;
                                ticketingCardPage.ApplyFOPCRVButton.Visibility = Visibility.Hidden;
                                tmuWindow.Content = ticketingCardPage;
                            }

                            // The EMD window likewise gets a new page each time, with the
                            // ticket-only CRV buttons hidden.
                            if (!emdFopExists && fopWindow != null)
                            {
                                CyvivoVirtualCard emdCardPage = new CyvivoVirtualCard();
                                emdCardPage.CreateCRVButton.Visibility = Visibility.Hidden;
                                emdCardPage.ApplyCRVButton.Visibility = Visibility.Hidden;
                                fopWindow.Content = emdCardPage;
                            }
                        }
                    }
                    
                    // Button visibility repeats the gates above: carrier match, kwt and a record
                    // locator, plus apply for the ticket button or no form of payment for the EMD
                    // button. Buttons are only ever collapsed, never removed.
                    SmartPnrContextualToolbarButton cardButton = pnrViewer.PnrContextualToolbar.FirstOrDefault(button => button.Name == "TicketFOP");
                    if (cardButton != null) cardButton.Visibility = apply && validatingCarriers.Count > 0 && kwt && pnrViewer.BookingFile.RecordLocator != null ? Visibility.Visible : Visibility.Collapsed;

                    SmartPnrContextualToolbarButton cardFOPButton = pnrViewer.PnrContextualToolbar.FirstOrDefault(button => button.Name == "EMDFOP");
                    if (cardFOPButton != null) cardFOPButton.Visibility = !emdFopExists && validatingCarriers.Count > 0 && kwt && pnrViewer.BookingFile.RecordLocator != null ? Visibility.Visible : Visibility.Collapsed;
                }
                else
                {
                    // Without air segments the windows are still looked up by ID, so card data
                    // left from an earlier booking can be cleared.
                    tmuWindow = tmuWindow == null ? UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "tmuWindow") : tmuWindow;
                    fopWindow = fopWindow == null ? UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "fopWindow") : fopWindow;

                    // Only a non-empty string context is cleared; an empty string is left as it
                    // is.
                    if (tmuWindow != null && tmuWindow.DataContext != null && tmuWindow.DataContext.GetType().Name.ToLower() == "string" && tmuWindow.DataContext.ToString() != "")
                    {
                        tmuWindow.DataContext = "";
                    }

                    if (fopWindow != null && fopWindow.DataContext != null && fopWindow.DataContext.GetType().Name.ToLower() == "string" && fopWindow.DataContext.ToString() != "")
                    {
                        fopWindow.DataContext = "";
                    }

                    // Both buttons are collapsed when the booking has no air segments.
                    SmartPnrContextualToolbarButton cardButton = pnrViewer.PnrContextualToolbar.FirstOrDefault(button => button.Name == "TicketFOP");
                    if (cardButton != null) cardButton.Visibility = Visibility.Collapsed;

                    SmartPnrContextualToolbarButton cardFOPButton = pnrViewer.PnrContextualToolbar.FirstOrDefault(button => button.Name == "EMDFOP");
                    if (cardFOPButton != null) cardFOPButton.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
