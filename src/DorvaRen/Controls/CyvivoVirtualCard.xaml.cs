/*
 * Builds a WPF panel that lists funding accounts for the current agent and sends the chosen one to
 * Plugin methods. The constructor keeps only credentials whose sign-on, PCC and country match the
 * current session, turns them into display entries and binds them to the cyvivoFundingCurrency
 * selector. Picking an entry fetches that account's balance asynchronously and stores it in the
 * selector's Tag. The four click handlers then pass the selected value, and for the create
 * handlers that Tag, to Plugin together with a window found by its ID. Tag is the only state
 * shared between the selection handler and the create handlers.
 */
using Travelport.Smartpoint.Helpers.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Newtonsoft.Json;

namespace DorvaRen
{
    public partial class CyvivoVirtualCard : Grid
    {
        /// <summary>
        /// After the constructor this list is never null, because an absent credential source falls
        /// back to an empty list.
        /// </summary>
        private List<AVCCurrency> fundingAccounts { get; set; }
        public CyvivoVirtualCard()
        {
            PnrViewerControl currentSelectedPNRTab = UIHelper.Instance.CurrentPnrViewerControl;
            Plugin plugin = new Plugin();

            List<string> currentSignOnPcc = plugin.GetCurrentSignOnPCC();

            var hostUserSettings = ((SmartpointUserControl)currentSelectedPNRTab.DataContext).Connection.HostUserSettings;
            string isoCountryCode = hostUserSettings.CurrentAgencyInformation.IsoCountryCode;
            string CreatorSignOn = currentSelectedPNRTab.BookingFile.CurrentAgencySignOnIdentifier;
            // With no sign-on PCC list, or an empty one, the host's current PCC is used; otherwise
            // the element at index 1 is taken.
            string CreatorSignOnPcc = currentSignOnPcc == null || currentSignOnPcc.Count <= 0 ? hostUserSettings.CurrentPcc : currentSignOnPcc[1];

            // All three fields must match; when the credential source is null the chain yields
            // null and the final ?? supplies an empty list.
            fundingAccounts = VirtualCardClient.CYVIVOCredentials.Value?.Where(CYVIVOCredentials =>
            {
                return ((CYVIVOCredentials.SignonId == CreatorSignOn) && (CYVIVOCredentials.SignonPcc == CreatorSignOnPcc) && (CYVIVOCredentials.CountryCode == isoCountryCode));
            }).
            Select(CYVIVOCredentials =>
            {               
                AVCCurrency v = new AVCCurrency();
                // The display text joins funding ID and account name, e.g. FundingID "F1" and
                // AccountName "Main" give "A/c #:F1(A/c Name:Main)".
                v.fundingAccountName = "A/c #:" + CYVIVOCredentials.FundingID + "(A/c Name:" + CYVIVOCredentials.AccountName + ")";
                v.fundingCurrency = CYVIVOCredentials.CurrencyCode;
                return v;
            })?.Distinct()?.ToList() ?? new List<AVCCurrency>();
            // Must run before cyvivoFundingCurrency is used, since the named XAML element is
            // created here.
            InitializeComponent();
            cyvivoFundingCurrency.ItemsSource = fundingAccounts;
            cyvivoFundingCurrency.Background = this.Background;
            if (fundingAccounts.Count > 0)
            {
                cyvivoFundingCurrency.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden keeps the selector's layout space, unlike Collapsed.
                cyvivoFundingCurrency.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// Marks the routed event handled so it stops bubbling, then asks Plugin to create using
        /// the selected account and its cached balance.
        /// </summary>
        internal void CreateCRVButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Plugin plugin = new Plugin();
            // The cast gives null when the button's parent is not this panel type.
            var parent = (sender as Button).Parent as CyvivoVirtualCard;
            var currentSelectedPNRTab = UIHelper.Instance.CurrentPnrViewerControl;
            // Null when no window with this ID is open; passed by ref so Plugin may replace it.
            ISmartpointWindow child = UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "tmuWindow");
            // Tag holds the balance from FundingCurrency_SelectionChanged; before any selection it
            // is null and 0 is used.
            plugin.GetBookingFileFOP(currentSelectedPNRTab, false, true, cyvivoFundingCurrency.SelectedValue?.ToString(), (double)(cyvivoFundingCurrency.Tag ?? 0d), ref child, ref parent);
        }

        /// <summary>
        /// Same lookup as the create handler, but calls SetBookingFileFOP and passes no balance.
        /// </summary>
        public void ApplyCRVButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Plugin plugin = new Plugin();
            var parent = (sender as Button).Parent as CyvivoVirtualCard;
            var currentSelectedPNRTab = UIHelper.Instance.CurrentPnrViewerControl;
            ISmartpointWindow child = UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "tmuWindow");
            plugin.SetBookingFileFOP(currentSelectedPNRTab, false, true, cyvivoFundingCurrency.SelectedValue?.ToString(), ref child, ref parent);
        }


        /// <summary>
        /// Swaps the two boolean flags relative to the CRV handlers and targets the window with ID
        /// "fopWindow".
        /// </summary>
        public void CreateFOPCRVButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Plugin plugin = new Plugin();
            var parent = (sender as Button).Parent as CyvivoVirtualCard;
            var currentSelectedPNRTab = UIHelper.Instance.CurrentPnrViewerControl;
            ISmartpointWindow fopChild = UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "fopWindow");
            plugin.GetBookingFileFOP(currentSelectedPNRTab, true, false, cyvivoFundingCurrency.SelectedValue?.ToString(), (double)(cyvivoFundingCurrency.Tag ?? 0d), ref fopChild, ref parent);
        }


        public void ApplyFOPCRVButton_Click(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            Plugin plugin = new Plugin();
            var parent = (sender as Button).Parent as CyvivoVirtualCard;
            var currentSelectedPNRTab = UIHelper.Instance.CurrentPnrViewerControl;
            ISmartpointWindow fopChild = UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "fopWindow");
            plugin.SetBookingFileFOP(currentSelectedPNRTab, true, false, cyvivoFundingCurrency.SelectedValue?.ToString(), ref fopChild, ref parent);
        }

        /// <summary>
        /// An async void event handler: Tag changes only after the await finishes, so a click in
        /// the meantime reads the earlier Tag.
        /// </summary>
        private async void FundingCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            if (cyvivoFundingCurrency.SelectedValue != null)
            {
                Plugin plugin = new Plugin();
                var currentSelectedPNRTab = UIHelper.Instance.CurrentPnrViewerControl;
                var fundingBalance = await plugin.CYVIVOFundingAccountBalance(currentSelectedPNRTab, cyvivoFundingCurrency.SelectedValue?.ToString());
                cyvivoFundingCurrency.Tag = fundingBalance;
            }
            else
            {
                // A double literal, so the (double) cast in the create handlers can unbox it.
                cyvivoFundingCurrency.Tag = 0.00;
            }
        }
    }
}
