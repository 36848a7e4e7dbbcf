/*
 * Builds the AVC report window and its toolbar button, and runs the two-step virtual card
 * form-of-payment flow. GetBookingFileFOP asks VirtualCardIssue for a card and, on success, stores
 * a ready-made host command string in smartWindow.DataContext while switching which buttons of the
 * CyvivoVirtualCard control are visible. SetBookingFileFOP later reads that string back, records
 * the card through TransactionData.UpdateVirtualCardFOP, clears the stored string and sends the
 * host commands. So GetBookingFileFOP must run before SetBookingFileFOP, and
 * smartWindow.DataContext is the only thing carrying the command between them. The report part
 * keeps its window and grid in the fields unlWindow and gridBlockUnload, which the toolbar
 * button's command reads when clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Travelport.MvvmHelper;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.TravelData;
using System.Windows.Resources;
using System.Windows.Markup;
using System.Security.Cryptography.X509Certificates;

namespace DorvaRen
{
    public sealed partial class Plugin : HostPlugin
    {
        /// <summary>
        /// Builds the report window, its grid and the toolbar button in one pass. It runs only when
        /// KuwaitOnlyAccess(false) is true and no draggable toolbar button named "unloadAVC" exists
        /// yet. The button added at the end has that name, so after one successful run every later
        /// call does nothing.
        /// </summary>
        private void SetUnloadAVC(PnrViewerControl pnrViewer)
        {
            try
            {
                var isKuwaitAgency = KuwaitOnlyAccess(false);
                if (!UIHelper.Instance.CurrentSmartTerminalWindow.DraggableToolbarVisible.Any(button => button.Name == "unloadAVC") && isKuwaitAgency)
                {
                    // A new grid is made each time the guard passes, but an existing unlWindow is
                    // reused through the null-coalescing assignment.
                    gridBlockUnload = new DataGrid { AutoGenerateColumns = false, Margin = new Thickness(5) };
                    unlWindow = unlWindow ?? UIHelper.Instance.CreateNewSmartpointWindow("unlWindow");
                    unlWindow.Title = "AVC Report";
                    unlWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    // Cancelling Closing and hiding instead keeps the same window instance alive,
                    // so it can be shown again later without being rebuilt.
                    unlWindow.Closing += (o, arg) => { arg.Cancel = true; ((ISmartpointWindow)o).Hide(); };
                    unlWindow.Width = 855;
                    unlWindow.Height = 500;

                    // Setting the width and height equal to their minimum and maximum pins the
                    // toolbar button at 40 by 19 whatever its content.
                    SmartCustomToolbarButton history = new SmartCustomToolbarButton();
                    history.ButtonContentDefault = "Unload AVC";
                    history.Name = "unloadAVC";
                    history.MaxWidth = 40;
                    history.MinWidth = 40;
                    history.Width = 40;
                    history.MaxHeight = 19;
                    history.MinHeight = 19;
                    history.Height = 19;
                    history.ToolTip = "AVC Report";
                    history.Content = "AVCR";
                    history.ButtonContentSelected = history.ButtonContentDefault;
                    history.ButtonContentHover = new System.Windows.Controls.TextBlock(new Bold(new Run("Unload AVC")));
                    // The lambda reads unlWindow and gridBlockUnload only when the button is
                    // clicked, so ShowUnloadAVC gets the field values current at click time rather
                    // than those at setup. The pnrViewer it receives is the one captured from this
                    // call.
                    history.Command = new RelayCommand((o) => { ShowUnloadAVC(ref unlWindow, ref gridBlockUnload, ref pnrViewer); });
                    // Content is assigned twice below; the later "Close" is what the button shows.
                    SmartCustomToolbarButton closeBtn = new SmartCustomToolbarButton();
                    closeBtn.ButtonContentDefault = "Close AVC";
                    closeBtn.Content = "Close AVC";
                    closeBtn.MaxWidth = 100;
                    closeBtn.MinWidth = 100;
                    closeBtn.Width = 100;
                    closeBtn.MaxHeight = 30;
                    closeBtn.MinHeight = 30;
                    closeBtn.Height = 30;
                    closeBtn.Content = "Close";
                    closeBtn.ButtonContentSelected = closeBtn.ButtonContentDefault;
                    closeBtn.ButtonContentHover = new System.Windows.Controls.TextBlock(new Bold(new Run("Close AVC")));
                    closeBtn.Margin = new Thickness(0, 5, 0, 5);
                    closeBtn.Command = new RelayCommand((o) => { CloseAVC(ref unlWindow); });

                    // Static hint label placed under the close button; its text is fixed and is
                    // not computed from the grid data.
                    Label credentialInfo = new Label();
                    credentialInfo.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    credentialInfo.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    credentialInfo.Name = "credentialInfo";
                    credentialInfo.Content = " Info:-Last 30 days AVC entries are being displaying here...";
                    credentialInfo.Width = 813;
                    credentialInfo.Height = 33;
                    credentialInfo.BringIntoView();
                    credentialInfo.Visibility = Visibility.Visible;
                    credentialInfo.FontSize = 13;
                    credentialInfo.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Crimson);

                    // The fixed grid width of 835 holds all columns: 60+120+233+70+57+60+75+56 =
                    // 731 for the text columns, plus 102 for the Action column, gives 833.
                    gridBlockUnload.Width = 835;
                    gridBlockUnload.MaxWidth = 835;
                    gridBlockUnload.MinWidth = 835;
                    gridBlockUnload.Height = 380;
                    gridBlockUnload.MaxHeight = 380;
                    gridBlockUnload.MinHeight = 380;
                    gridBlockUnload.ColumnHeaderHeight = 25;

                    // Each binding path is resolved by name on the row item at runtime. A property
                    // the row type lacks yields an empty cell and a binding trace message, not an
                    // exception.
                    gridBlockUnload.Columns.Add(new DataGridTextColumn { Header = "PNR", Width = 60, Binding = new Binding("PNR") });
                    gridBlockUnload.Columns.Add(new DataGridTextColumn { Header = "Card #", Width = 120, Binding = new Binding("AccountNumber") });
                    gridBlockUnload.Columns.Add(new DataGridTextColumn { Header = "Card Holder", Width = 233, Binding = new Binding("AccountHolder") });
                    gridBlockUnload.Columns.Add(new DataGridTextColumn { Header = "Card Expiry", Width = 70, Binding = new Binding("ExpiryDate") });
                    gridBlockUnload.Columns.Add(new DataGridTextColumn { Header = "Currency", Width = 57, Binding = new Binding("VirtualCardCurrency") });
                    gridBlockUnload.Columns.Add(new DataGridTextColumn { Header = "Amount", Width = 60, Binding = new Binding("Amount") });
                    gridBlockUnload.Columns.Add(new DataGridTextColumn { Header = "Use-by Date", Width = 75, Binding = new Binding("TicketingDate") });
                    gridBlockUnload.Columns.Add(new DataGridTextColumn { Header = "FOP Type", Width = 56, Binding = new Binding("FOPType") });

                    // Create a custom header style with background color
                    gridBlockUnload.ColumnHeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                    {
                        Setters = { new Setter(System.Windows.Controls.Control.BackgroundProperty, new SolidColorBrush(System.Windows.Media.Colors.LightBlue)) }
                    };
                    // Without this setting the grid shows an extra blank placeholder row for
                    // adding new items.
                    gridBlockUnload.CanUserAddRows = false;

                    // The template is built in code with FrameworkElementFactory, so each row gets
                    // its own "Block & Release" button. The button takes the row's item as its
                    // DataContext, which lets BlockAndRelease_Click tell which entry was clicked.
                    var blockReleaseButton = new DataTemplate();
                    var blockReleaseButtonFactory = new FrameworkElementFactory(typeof(SmartCustomToolbarButton));
                    blockReleaseButtonFactory.SetValue(SmartCustomToolbarButton.NameProperty, "BlockRelease");
                    blockReleaseButtonFactory.SetValue(SmartCustomToolbarButton.ContentProperty, "Block & Release");
                    blockReleaseButtonFactory.AddHandler(SmartCustomToolbarButton.ClickEvent, new RoutedEventHandler(BlockAndRelease_Click));
                    blockReleaseButton.VisualTree = blockReleaseButtonFactory;

                    gridBlockUnload.Columns.Add(new DataGridTemplateColumn
                    {
                        Header = "Action",
                        Width = 102,
                        CellTemplate = blockReleaseButton
                    });
                    // Runs each time the grid generates or reuses a row container, not once per
                    // data item.
                    gridBlockUnload.LoadingRow += new EventHandler<DataGridRowEventArgs>(gridBlockUnload_LoadingRow);

                    // The ItemsControl stacks its children vertically in insertion order: grid,
                    // then close button, then label. Their heights, 380 + 30 + 10 of button margin
                    // + 33 = 453, fit the fixed 457.
                    ItemsControl gridItems = new ItemsControl();
                    gridItems.Items.Add(gridBlockUnload);
                    gridItems.Items.Add(closeBtn);
                    gridItems.Items.Add(credentialInfo);

                    gridItems.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    gridItems.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                    gridItems.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                    gridItems.MaxWidth = 855;
                    gridItems.MinWidth = 855;
                    gridItems.MaxHeight = 457;
                    gridItems.MinHeight = 457;
                    gridItems.BorderThickness = new Thickness() { Top = 1, Bottom = 1, Left = 1, Right = 1 };
                    gridItems.Background = new SolidColorBrush(System.Windows.Media.Colors.LemonChiffon);
                    gridItems.BringIntoView();
                    gridItems.Visibility = Visibility.Visible;
                    // The window content is set before the button goes on the toolbar, so a click
                    // can never reach a window that has no content yet.
                    unlWindow.Content = gridItems;
                    // Adding the button named "unloadAVC" is what makes the guard above false on
                    // later calls.
                    UIHelper.Instance.AddButtonToDraggableToolbar(UIHelper.Instance.CurrentSmartTerminalWindow, history);
                }
            }
            catch (Exception ex)
            {

            }
        }

        #region CRVFOP

        /// <summary>
        /// Two independent branches: the ticket branch runs when isTicketModifier is true, the EMD
        /// branch when isFOP is true, and both run if both flags are set. Each asks
        /// VirtualCardIssue for a card and branches on the exact ReturnLabel text. Only the "Open"
        /// result stores a non-empty command in smartWindow.DataContext; every failure path clears
        /// it and hides the window.
        /// </summary>
        internal void GetBookingFileFOP(PnrViewerControl pnrViewer, bool isFOP, bool isTicketModifier, string VCNCurrency, double cyvivoFundBalance, ref ISmartpointWindow smartWindow, ref CyvivoVirtualCard cyvivoVirtualCard)
        {
            if (isTicketModifier)
            {
                // A card is requested only if at least one filed fare has a null or empty
                // FormOfPayments list.
                if (pnrViewer.BookingFile.FiledFares.Any(fare => fare.FormOfPayments == null) || pnrViewer.BookingFile.FiledFares.Any(Fare => Fare.FormOfPayments != null && Fare.FormOfPayments.Count <= 0))
                {
                    // The ticket path passes an empty EMD currency and an amount of 0 to
                    // VirtualCardIssue.
                    var cmdObj = VirtualCardIssue(pnrViewer, VCNCurrency, "", cyvivoFundBalance, 0);
                    // Setting an empty string here means that, unless the "Open" branch overwrites
                    // it, SetBookingFileFOP's non-empty check rejects the stored value.
                    smartWindow.DataContext = "";
                    if (cmdObj != null && cmdObj.ReturnLabel == "Open")
                    {
                        // Builds the ticket command from the card data. For example, AccountNumber
                        // "1234", ExpiryMonth "05" and ExpiryDate "2027" give "TMU1FCA1234*D0527";
                        // Substring(2, 2) takes the third and fourth characters of ExpiryDate.
                        smartWindow.DataContext = "TMU1FCA" + cmdObj.AccountNumber + "*D" + cmdObj.ExpiryMonth + cmdObj.ExpiryDate.Substring(2, 2);
                        cyvivoVirtualCard.cardHolder.Text = "NAME   :" + cmdObj.AccountHolder;
                        cyvivoVirtualCard.cardExpiry.Text = "Expiry :" + cmdObj.ExpiryMonth + "/" + cmdObj.ExpiryDate.Substring(2, 2) + "               " + cmdObj.VirtualCardCurrency + " " + cmdObj.Amount.ToString();
                        cyvivoVirtualCard.cardNumber.Text = cmdObj.AccountNumber;
                        // Only the Apply button stays visible, and the currency selector is locked
                        // so the currency cannot change between issuing the card and applying it.
                        cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Visible;
                        cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = false;
                    }
                    else if (cmdObj != null && cmdObj.ReturnLabel == "Unavailable")
                    {
                        // On "Unavailable" the ticket path offers CreateCRVButton again so the
                        // user can retry.
                        cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Visible;
                        cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                        smartWindow.DataContext = null;
                        smartWindow.Hide();
                        UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "Virtual Card not available..." }, System.Windows.MessageBoxImage.Error);
                    }
                    else if (cmdObj != null && cmdObj.ReturnLabel == "Insufficient fund for the transaction.")
                    {
                        // The label is matched against the full message text. This case shows
                        // CreateFOPCRVButton rather than CreateCRVButton, and the message reports
                        // the balance returned in cmdObj.
                        cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Visible;
                        cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                        smartWindow.DataContext = null;
                        smartWindow.Hide();
                        UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "Insufficient fund for the transaction. Available fund is:" + VCNCurrency + " " + cmdObj.cyvivoFundBalance.ToString() }, System.Windows.MessageBoxImage.Error);
                    }
                    else
                    {
                        // Reached for a null cmdObj or any label not matched above.
                        cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Visible;
                        cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                        smartWindow.DataContext = null;
                        smartWindow.Hide();
                        UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "Something wend wrong..." }, System.Windows.MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Every fare already has a form of payment, so no card is requested and
                    // DataContext is left as it was.
                    cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Hidden;
                    cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Visible;
                    cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                    cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                    cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                    UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "Ticket FOP existing." }, System.Windows.MessageBoxImage.Error);
                }
            }

            if (isFOP)
            {
                // The EMD path acts only when the booking has no booking-level FormOfPayment.
                if (pnrViewer.BookingFile.FormOfPayment == null)
                {
                    string emdCurrency = "";
                    // GetEMDAmount fills emdCurrency through the ref argument, and that value
                    // stands in for VCNCurrency when the caller passed none.
                    double fopAmount = GetEMDAmount(ref emdCurrency);
                    if (string.IsNullOrEmpty(VCNCurrency))
                    {
                        VCNCurrency = emdCurrency;
                    }
                    // A zero or negative amount ends the call before any card is requested.
                    // DataContext is not touched on this path.
                    if (fopAmount <= 0)
                    {
                        smartWindow.Hide();
                        UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "Amount for EMD FOP not available..." }, System.Windows.MessageBoxImage.Error);
                        return;
                    }
                    var cmdObj = VirtualCardIssue(pnrViewer, VCNCurrency, emdCurrency, cyvivoFundBalance, fopAmount);
                    if (cmdObj != null && cmdObj.ReturnLabel == "Open")
                    {
                        // Builds the EMD command. For example, AccountNumber "1234", ExpiryMonth
                        // "05" and ExpiryDate "2027" give "F.CA1234/D0527".
                        smartWindow.DataContext = "F.CA" + cmdObj.AccountNumber + "/D" + cmdObj.ExpiryMonth + cmdObj.ExpiryDate.Substring(2, 2);
                        cyvivoVirtualCard.cardHolder.Text = "NAME  :" + cmdObj.AccountHolder;
                        cyvivoVirtualCard.cardExpiry.Text = "Expiry :" + cmdObj.ExpiryMonth + "/" + cmdObj.ExpiryDate.Substring(2, 2) + "               " + cmdObj.VirtualCardCurrency + " " + cmdObj.Amount.ToString();
                        cyvivoVirtualCard.cardNumber.Text = cmdObj.AccountNumber;
                        // Only ApplyFOPCRVButton stays visible, and the currency selector is
                        // locked until the card is applied.
                        cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Visible;
                        cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = false;
                    }
                    else if (cmdObj != null && cmdObj.ReturnLabel == "Unavailable")
                    {
                        // Every EMD failure case leaves CreateFOPCRVButton as the only visible
                        // button.
                        cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Visible;
                        cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                        smartWindow.DataContext = null;
                        smartWindow.Hide();
                        UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "Virtual Card not available..." }, System.Windows.MessageBoxImage.Error);
                    }
                    else if (cmdObj != null && cmdObj.ReturnLabel == "Insufficient fund for the transaction.")
                    {
                        cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Visible;
                        cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                        smartWindow.DataContext = null;
                        smartWindow.Hide();
                        UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "Insufficient fund for the transaction. Available fund is:" + VCNCurrency + " " + cmdObj.cyvivoFundBalance.ToString() }, System.Windows.MessageBoxImage.Error);
                    }
                    else
                    {
                        cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Visible;
                        cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                        cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                        smartWindow.DataContext = null;
                        smartWindow.Hide();
                        UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "Something wend wrong..." }, System.Windows.MessageBoxImage.Error);
                    }
                }
                else
                {
                    // An EMD form of payment already exists, so only the Apply button is shown and
                    // no card is requested.
                    cyvivoVirtualCard.CreateCRVButton.Visibility = System.Windows.Visibility.Hidden;
                    cyvivoVirtualCard.ApplyCRVButton.Visibility = System.Windows.Visibility.Hidden;
                    cyvivoVirtualCard.CreateFOPCRVButton.Visibility = System.Windows.Visibility.Hidden;
                    cyvivoVirtualCard.ApplyFOPCRVButton.Visibility = System.Windows.Visibility.Visible;
                    cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                    UIHelper.Instance.ShowMessageBox("AVC", new List<string>() { "EMD FOP existing." }, System.Windows.MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Applies the command stored by GetBookingFileFOP. It records the card, resets the card
        /// display, clears the stored command and then sends the host commands. The check requires
        /// the DataContext's runtime type to be exactly string and its text to be non-empty.
        /// </summary>
        internal void SetBookingFileFOP(PnrViewerControl pnrViewer, bool isFOP, bool isTicketModifier, string VCNCurrency, ref ISmartpointWindow smartWindow, ref CyvivoVirtualCard cyvivoVirtualCard)
        {
            if (smartWindow.DataContext != null && smartWindow.DataContext.GetType() == typeof(string) && !string.IsNullOrEmpty(smartWindow.DataContext.ToString()))
            {
                // The window is hidden before any recording or host traffic takes place.
                smartWindow.Hide();
                var FOPCmdValue = smartWindow.DataContext.ToString();
                var signOnDetails = GetCurrentSignOnPCC();

                var hostUserSettings = ((pnrViewer.DataContext as Travelport.Smartpoint.Controls.SmartpointUserControl)).Connection.HostUserSettings;

                string IsoCountryCode = hostUserSettings.CurrentAgencyInformation.IsoCountryCode;
                string CreatorSignOn = pnrViewer.BookingFile.CurrentAgencySignOnIdentifier;
                // When GetCurrentSignOnPCC returns a non-empty list, its second element is used as
                // the PCC; otherwise the host settings' CurrentPcc is used.
                string CreatorSignOnPcc = signOnDetails != null && signOnDetails.Count > 0 ? signOnDetails[1] : hostUserSettings.CurrentPcc;
                string TicketingCurrency = VCNCurrency;
                // The credential must match on all four values: PCC, sign-on identifier, ISO
                // country code and currency. The currency comes from VCNCurrency as passed to this
                // call.
                var cyvivoCredential = VirtualCardClient.CYVIVOCredentials.Value.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode && Credentials.CurrencyCode == TicketingCurrency);

                if (isTicketModifier)
                {
                    // Recovers the card number from the stored command, e.g. "TMU1FCA1234*D0527"
                    // splits at '*' to "TMU1FCA1234", and removing the prefix gives "1234".
                    var cardNumber = FOPCmdValue.Split('*')[0].Replace("TMU1FCA", "");
                    // Records the card against the record locator as type "TICKET", with the
                    // ticket issue action time formatted as "yyyy-MM-dd HH:mm:ss".
                    TransactionData.UpdateVirtualCardFOP(new VirtualCardResponseDetails
                    {
                        PNR = pnrViewer.BookingFile.RecordLocator,
                        AccountNumber = cardNumber,
                        CreatorSignOn = CreatorSignOn,
                        FundingId = cyvivoCredential.FundingID,
                        FOPType = "TICKET",
                        TicketingDate = pnrViewer.BookingFile.TicketIssue.ActionDateTime.ToString("yyyy-MM-dd HH:mm:ss")
                    });
                    // Resets the card display and unlocks the currency selector for the next card.
                    // SelectedIndex = -1 clears the selection and is set only when the selector
                    // has items.
                    cyvivoVirtualCard.cardHolder.Text = "NAME  :";
                    cyvivoVirtualCard.cardNumber.Text = "";
                    cyvivoVirtualCard.cardExpiry.Text = "Expiry :";
                    cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                    if (cyvivoVirtualCard.cyvivoFundingCurrency.HasItems)
                    {
                        cyvivoVirtualCard.cyvivoFundingCurrency.SelectedIndex = -1;
                    }
                }
                else if (isFOP)
                {
                    // Recovers the card number from the EMD command, e.g. "F.CA1234/D0527" splits
                    // at '/' to "F.CA1234", and removing "F.CA" gives "1234".
                    var cardNumber = FOPCmdValue.Split('/')[0].Replace("F.CA", "");
                    TransactionData.UpdateVirtualCardFOP(new VirtualCardResponseDetails
                    {
                        PNR = pnrViewer.BookingFile.RecordLocator,
                        AccountNumber = cardNumber,
                        CreatorSignOn = CreatorSignOn,
                        FundingId = cyvivoCredential.FundingID,
                        FOPType = "EMD",
                        TicketingDate = pnrViewer.BookingFile.TicketIssue.ActionDateTime.ToString("yyyy-MM-dd HH:mm:ss")
                    });

                    cyvivoVirtualCard.cardHolder.Text = "NAME  :";
                    cyvivoVirtualCard.cardNumber.Text = "";
                    cyvivoVirtualCard.cardExpiry.Text = "Expiry :";
                    cyvivoVirtualCard.cyvivoFundingCurrency.IsEnabled = true;
                    if (cyvivoVirtualCard.cyvivoFundingCurrency.HasItems)
                    {
                        cyvivoVirtualCard.cyvivoFundingCurrency.SelectedIndex = -1;
                    }
                }
                // Clearing the stored command means a second call without a new GetBookingFileFOP
                // falls through to the "Please create an FOP AVC" message.
                smartWindow.DataContext = null;
                if (isTicketModifier)
                {
                    string tmuCommand = "";
                    // After the prefix is removed the value is "1234*D0527". The loop then
                    // rebuilds one command per fare that still lacks a form of payment, using the
                    // 1-based fare number. For example, the fare at index 2 gets
                    // "TMU3FCA1234*D0527", and fares that already have a form of payment get no
                    // command.
                    FOPCmdValue = FOPCmdValue.Replace("TMU1FCA", "");
                    for (var filedFare = 0; filedFare < pnrViewer.BookingFile.FiledFares.Count; filedFare++)
                    {
                        if (pnrViewer.BookingFile.FiledFares[filedFare].FormOfPayments == null || (pnrViewer.BookingFile.FiledFares[filedFare].FormOfPayments != null && pnrViewer.BookingFile.FiledFares[filedFare].FormOfPayments.Count <= 0))
                        {
                            tmuCommand = "TMU" + (filedFare + 1).ToString() + "FCA" + FOPCmdValue;
                            CoreHelper.Instance.SendHostCommand(tmuCommand, UIHelper.Instance.CurrentTEControl, true);
                        }
                    }
                }
                else
                {
                    // The EMD command is sent exactly as stored.
                    CoreHelper.Instance.SendHostCommand(FOPCmdValue, UIHelper.Instance.CurrentTEControl, true);
                }
                // Sent on both paths, after the form-of-payment commands.
                CoreHelper.Instance.SendHostCommand("R.GP+ER", UIHelper.Instance.CurrentTEControl, true);
            }
            else
            {
                // Reached when no card command was stored, or the stored one was cleared by an
                // earlier apply or a failed request.
                UIHelper.Instance.ShowMessageBox("FOP", new List<string>() { "Please create an FOP AVC" }, System.Windows.MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
