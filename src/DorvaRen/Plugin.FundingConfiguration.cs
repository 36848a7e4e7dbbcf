/*
 * Lets an agent see the AVC report for the current sign-on and, when no stored credential matches
 * that sign-on, enter and save funding credentials. ShowUnloadAVC works out the sign-on, PCC,
 * agency, country and currency from the current booking and host settings. It then either fills
 * the report grid and shows the report window, or builds a configuration window once from the
 * plugin's shared text boxes and funding grid. That window's Save button calls SaveAVC, which
 * checks the fields, writes nine keyed credential rows and the funding accounts in one call, and
 * then clears and hides the window. Later calls find the window by its ID and show it again
 * instead of rebuilding it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using Travelport.MvvmHelper;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.UI;

namespace DorvaRen
{
    /// <summary>
    /// Smartpoint Plugin class.
    /// </summary>
	public sealed partial class Plugin : HostPlugin
    {
        /// <summary>
        /// Checks the fields, works out the identity, saves, and then clears and hides smartWindow
        /// once the checks pass. The IsoCountryCode to TicketingCurrency parameters are overwritten
        /// from the current booking before use, so the values a caller passes have no effect.
        /// vcnWindow, when given, gets a fresh CyvivoVirtualCard after a successful save.
        /// </summary>
        private void SaveAVC(ref ISmartpointWindow smartWindow, string fundingAccountValue, string fundingAccountNameValue, string productIDValue, string clientIDValue, string clientSecretValue, string keyIDValue, string keySecretValue, string channelValue, string serviceUriValue, string IsoCountryCode, string CreatorSignOn, string CreatorSignOnPcc, string CreatorSignOnAgency, string TicketingCurrency, ISmartpointWindow vcnWindow = null)
        {
            // A field that still shows its exact prompt text counts as not filled in. The checks
            // run in the window's top-to-bottom order, so the first unfilled field gets the
            // message and the focus, and nothing is saved or hidden. Only an exact match stops the
            // save: any other text, an empty one included, goes through.
            if (fundingAccount.Text == "Input default funding A/c # here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input default funding A/c # first..." }, MessageBoxImage.Asterisk);
                fundingAccount.Focus();

                return;
            }

            if (fundingAccountName.Text == "Input default funding A/c name here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input default funding A/c name..." }, MessageBoxImage.Asterisk);
                fundingAccountName.Focus();

                return;
            }

            if (productID.Text == "Input Product ID here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input Product ID..." }, MessageBoxImage.Asterisk);
                productID.Focus();

                return;
            }
            
            if (clientID.Text == "Input Client ID here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input Client ID..." }, MessageBoxImage.Asterisk);
                clientID.Focus();

                return;
            }
            
            if (clientSecret.Text == "Input Client Secret here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input Client Secret..." }, MessageBoxImage.Asterisk);
                clientSecret.Focus();

                return;
            }
            
            if (keyID.Text == "Input Key ID here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input Key ID..." }, MessageBoxImage.Asterisk);
                keyID.Focus();

                return;
            }

            // The prompt compared for keySecret reads "Key Value", matching the KeyValue mapping
            // key further down rather than the field's name.
            if (keySecret.Text == "Input Key Value here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input Key Value..." }, MessageBoxImage.Asterisk);
                keySecret.Focus();

                return;
            }
            
            if (channel.Text == "Input Channel here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input Channel..." }, MessageBoxImage.Asterisk);
                channel.Focus();

                return;
            }

            // serviceUri is the last check; passing it means every field differs from its prompt.
            if (serviceUri.Text == "Input Service Uri here...")
            {
                UIHelper.Instance.ShowMessageBox("INFO:-", new List<string> { "Please input Service Uri..." }, MessageBoxImage.Asterisk);
                serviceUri.Focus();

                return;
            }
            
            PnrViewerControl currentPnrViewerControl = UIHelper.Instance.CurrentPnrViewerControl;
            HostUserSettings hostUserSettings = ((SmartpointUserControl)currentPnrViewerControl.DataContext).Connection.HostUserSettings;
            IsoCountryCode           = hostUserSettings.CurrentAgencyInformation.IsoCountryCode;
            CreatorSignOn            = currentPnrViewerControl.BookingFile.CurrentAgencySignOnIdentifier;
            // When SignOnPCC holds entries, index 1 is taken as the PCC and index 0 as the agency
            // name; otherwise the host's current PCC and the booking's owning agency are used.
            // Both lines test the same condition, so the PCC and the agency always come from the
            // same source.
            CreatorSignOnPcc         = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[1] : hostUserSettings.CurrentPcc;
            CreatorSignOnAgency      = SignOnPCC != null && SignOnPCC.Count > 0 ? SignOnPCC[0] : currentPnrViewerControl.BookingFile.OwningAgencyName;
            // The agency's AAT currency is stored on every credential row and is also recorded as
            // the new funding account's currency.
            TicketingCurrency        = hostUserSettings.CurrentAgencyInformation.AAAandAATInformation.AatCurrency.Code;

            // Nine rows are built, one per credential key, and each repeats the same sign-on, PCC,
            // agency, currency and country. ShowUnloadAVC later matches stored credentials on PCC,
            // sign-on and country, which are the values set on every row here.
            List<MappingDTO> mappingDTO = new List<MappingDTO>
            {
                new MappingDTO { Key = "FundingID", Value = fundingAccountValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode },
                new MappingDTO { Key = "AccountName", Value = fundingAccountNameValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode },
                new MappingDTO { Key = "ProductID", Value = productIDValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode },
                new MappingDTO { Key = "ClientID", Value = clientIDValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode },
                new MappingDTO { Key = "ClientSecret", Value = clientSecretValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode },
                new MappingDTO { Key = "KeyID", Value = keyIDValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode },
                new MappingDTO { Key = "KeyValue", Value = keySecretValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode },
                new MappingDTO { Key = "Channel", Value = channelValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode },
                new MappingDTO { Key = "ServiceUri", Value = serviceUriValue, SignonId = CreatorSignOn, SignonPcc = CreatorSignOnPcc, SignonName = CreatorSignOnAgency, CurrencyCode = TicketingCurrency, CountryCode = IsoCountryCode }
            };

            // ToList gives a new list, so the Add below leaves avcFund's own length unchanged. Its
            // items are the same objects, though (AVCFund must be a class for the member
            // assignments below to compile), so the stamping loop also changes the entries in
            // avcFund.
            List<AVCFund> avcfund = avcFund.ToList() ?? new List<AVCFund>();
            // The account typed in the top two fields is appended and takes the ticketing
            // currency.
            avcfund.Add(new AVCFund { fundingAccount = fundingAccountValue, fundingAccountName = fundingAccountNameValue, fundingCurrency = TicketingCurrency });
            // Every entry, older ones included, is stamped with the current sign-on and PCC, which
            // replaces whatever it held before.
            for (int i = 0; i < avcfund.Count; i++)
            {
                avcfund[i].SignonId = CreatorSignOn;
                avcfund[i].SignonPcc = CreatorSignOnPcc;
            }

            // Success and failure both fall through to the clear-and-hide steps below, so the
            // typed values are discarded either way.
            if (TransactionData.InsertCyvivoCredentials(mappingDTO, avcfund))
            {
                // The credentials that ShowUnloadAVC searches through CYVIVOCredentials.Value are
                // reset only after a successful insert.
                VirtualCardClient.CYVIVOCredentials.Reset();
                // vcnWindow is optional. The Save button built in ShowUnloadAVC passes none, so a
                // save from there replaces no window content.
                if (vcnWindow != null)
                {
                    var vcnWindowAV = new CyvivoVirtualCard();
                    vcnWindow.Content = vcnWindowAV;
                }
                UIHelper.Instance.ShowMessageBox("CREDENTIALS", new List<string> { "Successfully Saved" }, MessageBoxImage.Asterisk);
            }
            else
            {
                UIHelper.Instance.ShowMessageBox("CREDENTIALS", new List<string> { "Save Unsuccessful" }, MessageBoxImage.Hand);
            }

            // Clearing DataContext, resetting the shared fields and hiding rather than closing
            // leave the window ready to be shown again by ShowUnloadAVC's reuse branch.
            smartWindow.DataContext = "";
            resetCredentialFields();
            smartWindow.Hide();

        }
        /// <summary>
        /// Discards the input and hides the window. Hiding keeps the window registered under its ID
        /// for reuse, and its Closing handler refuses a real close anyway.
        /// </summary>
        private void CloseAVC(ref ISmartpointWindow smartWindow)
        {
            resetCredentialFields();
            smartWindow.Hide();
        }
        /// <summary>
        /// Shows the AVC report for the current sign-on. When no stored credential matches, it
        /// warns and opens the funding configuration window instead. smartWindow's Owner becomes
        /// the configuration window's owner, and gridBlockUnload must have at least three columns.
        /// </summary>
        private void ShowUnloadAVC(ref ISmartpointWindow smartWindow, ref DataGrid gridBlockUnload, ref PnrViewerControl _pnrViewer)
        {
            // The derivation is the same as in SaveAVC, but it reads GetCurrentSignOnPCC into
            // locals. These locals are also what the Save lambda captures, and SaveAVC recomputes
            // them anyway.
            List<string> currentSignOnPcc = GetCurrentSignOnPCC();
            PnrViewerControl currentPnrViewerControl = UIHelper.Instance.CurrentPnrViewerControl;
            HostUserSettings hostUserSettings = ((SmartpointUserControl)currentPnrViewerControl.DataContext).Connection.HostUserSettings;
            string IsoCountryCode = hostUserSettings.CurrentAgencyInformation.IsoCountryCode;
            string CreatorSignOn = currentPnrViewerControl.BookingFile.CurrentAgencySignOnIdentifier;
            string CreatorSignOnPcc = currentSignOnPcc != null && currentSignOnPcc.Count > 0 ? currentSignOnPcc[1] : hostUserSettings.CurrentPcc;
            string CreatorSignOnAgency = currentSignOnPcc != null && currentSignOnPcc.Count > 0 ? currentSignOnPcc[0] : currentPnrViewerControl.BookingFile.OwningAgencyName;
            string TicketingCurrency = hostUserSettings.CurrentAgencyInformation.AAAandAATInformation.AatCurrency.Code;

            // A credential matches only when PCC, sign-on and country all agree, and with several
            // matches the first one wins. If Value is null, the null-conditional gives null and
            // the configuration path runs.
            CredentialsDTO credential = VirtualCardClient.CYVIVOCredentials.Value?.FirstOrDefault(Credentials =>
            Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode);

            if (credential != null)
            {
                // The report is fetched by sign-on, PCC and the matched credential's FundingID. A
                // null result stops here with an error, and no window is shown.
                var dt = TransactionData.GetCYVIVOVirtualCardDetails(CreatorSignOn, CreatorSignOnPcc, credential.FundingID);
                if (dt == null)
                {
                    UIHelper.Instance.ShowMessageBox("AVC", new List<string> { "AVC report not available..." }, MessageBoxImage.Error);
                    return;
                }
                // The third column is pinned to one width that depends on the row count: 15 rows
                // gives 233, and 16 rows gives 218.
                if (dt.Count <= 15)
                {
                    gridBlockUnload.Columns[2].Width = 233;
                    gridBlockUnload.Columns[2].MaxWidth = 233;
                    gridBlockUnload.Columns[2].MinWidth = 233;
                }
                else
                {
                    gridBlockUnload.Columns[2].Width = 218;
                    gridBlockUnload.Columns[2].MaxWidth = 218;
                    gridBlockUnload.Columns[2].MinWidth = 218;
                }
                // The grid is filled before the window is shown, so the rows are in place when it
                // appears.
                gridBlockUnload.ItemsSource = dt;

                smartWindow.ShowDialog();
            }
            else
            {
                UIHelper.Instance.ShowMessageBox("WARNING", new List<string> { "AVC funding A/c not found for signon Pcc:" + CreatorSignOnPcc +
                    ". Please configure a funding A/c." }, MessageBoxImage.Exclamation);
                // The shared fields are reset before either branch, so a reused window opens empty
                // just as a new one does.
                resetCredentialFields();

                // The window is built only when no Smartpoint window has the ID fundWindow.
                // Because of that, the shared controls are configured and their focus and
                // Initialized handlers are attached only once. Later calls take the else branch
                // and show the existing window.
                if (UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "fundWindow") == null)
                {
                    ISmartpointWindow fundWindow = UIHelper.Instance.CreateNewSmartpointWindow("fundWindow");
                    ItemsControl fundContainer = new ItemsControl();
                    StackPanel stackPanel = new StackPanel();

                    // fundingAccount and the other text boxes are plugin members, not locals, so
                    // the same instances are placed here, read by the Save lambda and checked by
                    // SaveAVC.
                    fundingAccount.VerticalAlignment = VerticalAlignment.Bottom;
                    fundingAccount.HorizontalAlignment = HorizontalAlignment.Center;
                    fundingAccount.Name = "fundingAccount";
                    fundingAccount.Width = 490;
                    fundingAccount.Height = 23;
                    fundingAccount.BringIntoView();
                    fundingAccount.Visibility = Visibility.Visible;
                    fundingAccount.GotFocus += fundingAccount_GotFocus;
                    fundingAccount.LostFocus += fundingAccount_LostFocus;
                    fundingAccount.Initialized += fundingAccount_Initialized;
                    fundingAccount.Margin = new Thickness(left: 0, top: 5, right: 0, bottom: 5);
                    fundContainer.Items.Add(fundingAccount);

                    fundingAccountName.VerticalAlignment = VerticalAlignment.Bottom;
                    fundingAccountName.HorizontalAlignment = HorizontalAlignment.Center;
                    fundingAccountName.Name = "fundingAccountName";
                    fundingAccountName.Width = 490;
                    fundingAccountName.Height = 23;
                    fundingAccountName.BringIntoView();
                    fundingAccountName.Visibility = Visibility.Visible;
                    fundingAccountName.GotFocus += fundingAccountName_GotFocus;
                    fundingAccountName.LostFocus += fundingAccountName_LostFocus;
                    fundingAccountName.Initialized += fundingAccountName_Initialized;
                    fundingAccountName.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 5);
                    fundContainer.Items.Add(fundingAccountName);

                    // The grid has a fixed size of 490 by 100. The columns below add up to 487
                    // (0+140+180+100+67), so they fit inside that width.
                    gridAVCFundingAC.Width = 490;
                    gridAVCFundingAC.MaxWidth = 490;
                    gridAVCFundingAC.MinWidth = 490;
                    gridAVCFundingAC.Height = 100;
                    gridAVCFundingAC.MaxHeight = 100;
                    gridAVCFundingAC.MinHeight = 100;
                    gridAVCFundingAC.ColumnHeaderHeight = 25;

                    // This column holds each row's fundingId without showing it, because it has
                    // width 0 and is collapsed.
                    var fundingIDColumn = new DataGridTextColumn();
                    fundingIDColumn.Header = "FundingId";
                    fundingIDColumn.Width = 0;
                    // The bindings are by property name, so fundingId, fundingAccount,
                    // fundingAccountName and fundingCurrency must exist on the row items, or the
                    // cells stay empty.
                    fundingIDColumn.Binding = new System.Windows.Data.Binding("fundingId");
                    fundingIDColumn.Visibility = Visibility.Collapsed;
                    gridAVCFundingAC.Columns.Add(fundingIDColumn);

                    var fundingACColumn = new DataGridTextColumn();
                    fundingACColumn.Header = "Funding A/c#";
                    fundingACColumn.Width = 140;
                    fundingACColumn.Binding = new System.Windows.Data.Binding("fundingAccount");
                    gridAVCFundingAC.Columns.Add(fundingACColumn);

                    var fundingACNameColumn = new DataGridTextColumn();
                    fundingACNameColumn.Header = "Funding A/c Name";
                    fundingACNameColumn.Width = 180;
                    fundingACNameColumn.Binding = new System.Windows.Data.Binding("fundingAccountName");
                    gridAVCFundingAC.Columns.Add(fundingACNameColumn);

                    var fundingCurrencyColumn = new DataGridTextColumn();
                    fundingCurrencyColumn.Header = "Currency Code";
                    fundingCurrencyColumn.Width = 100;
                    fundingCurrencyColumn.Binding = new System.Windows.Data.Binding("fundingCurrency");
                    gridAVCFundingAC.Columns.Add(fundingCurrencyColumn);

                    gridAVCFundingAC.ColumnHeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader))
                    {
                        Setters = { new Setter(Control.BackgroundProperty, new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LightBlue)) }
                    };

                    // With no new-item row and no generated columns, rows come only from the items
                    // source, and only the five columns defined here appear.
                    gridAVCFundingAC.CanUserAddRows = false;
                    gridAVCFundingAC.AutoGenerateColumns = false;

                    // The Add button is built through a template for the buttons column's header,
                    // and Remove through a template for each row's cell. Every row therefore gets
                    // its own Remove button wired to the same handler.
                    DataTemplate cellTemplateForAdd = new DataTemplate();
                    FrameworkElementFactory factoryAdd = new FrameworkElementFactory(typeof(SmartCustomToolbarButton));
                    factoryAdd.SetValue(FrameworkElement.NameProperty, "Add");
                    factoryAdd.SetValue(ContentControl.ContentProperty, "      Add      ");
                    factoryAdd.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
                    factoryAdd.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(AddFundingId_Click));
                    cellTemplateForAdd.VisualTree = factoryAdd;

                    DataTemplate cellTemplateForRem = new DataTemplate();
                    FrameworkElementFactory factoryRem = new FrameworkElementFactory(typeof(SmartCustomToolbarButton));
                    factoryRem.SetValue(FrameworkElement.NameProperty, "Remove");
                    factoryRem.SetValue(ContentControl.ContentProperty, "Remove");
                    factoryRem.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(RemoveFundingId_Click));
                    cellTemplateForRem.VisualTree = factoryRem;

                    // The header template gives one Add button for the whole grid, and the cell
                    // template gives one Remove button per row.
                    var buttonsColumn = new DataGridTemplateColumn();
                    buttonsColumn.Width = 67;
                    buttonsColumn.HeaderTemplate = cellTemplateForAdd;

                    buttonsColumn.CellTemplate = cellTemplateForRem;

                    gridAVCFundingAC.Columns.Add(buttonsColumn);

                    fundContainer.Items.Add(gridAVCFundingAC);

                    productID.VerticalAlignment = VerticalAlignment.Bottom;
                    productID.HorizontalAlignment = HorizontalAlignment.Center;
                    productID.Name = "productID";
                    productID.Width = 490;
                    productID.Height = 23;
                    productID.BringIntoView();
                    productID.Visibility = Visibility.Visible;
                    productID.GotFocus += productID_GotFocus;
                    productID.LostFocus += productID_LostFocus;
                    productID.Initialized += productID_Initialized;
                    productID.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 5);
                    fundContainer.Items.Add(productID);

                    clientID.VerticalAlignment = VerticalAlignment.Bottom;
                    clientID.HorizontalAlignment = HorizontalAlignment.Center;
                    clientID.Name = "clientID";
                    clientID.Width = 490;
                    clientID.Height = 23;
                    clientID.BringIntoView();
                    clientID.Visibility = Visibility.Visible;
                    clientID.GotFocus += clientID_GotFocus;
                    clientID.LostFocus += clientID_LostFocus;
                    clientID.Initialized += clientID_Initialized;
                    clientID.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 5);
                    fundContainer.Items.Add(clientID);

                    clientSecret.VerticalAlignment = VerticalAlignment.Bottom;
                    clientSecret.HorizontalAlignment = HorizontalAlignment.Center;
                    clientSecret.Name = "clientSecret";
                    clientSecret.Width = 490;
                    clientSecret.Height = 23;
                    clientSecret.BringIntoView();
                    clientSecret.Visibility = Visibility.Visible;
                    clientSecret.GotFocus += clientSecret_GotFocus;
                    clientSecret.LostFocus += clientSecret_LostFocus;
                    clientSecret.Initialized += clientSecret_Initialized;
                    clientSecret.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 5);
                    fundContainer.Items.Add(clientSecret);

                    keyID.VerticalAlignment = VerticalAlignment.Bottom;
                    keyID.HorizontalAlignment = HorizontalAlignment.Center;
                    keyID.Name = "keyID";
                    keyID.Width = 490;
                    keyID.Height = 23;
                    keyID.BringIntoView();
                    keyID.Visibility = Visibility.Visible;
                    keyID.GotFocus += keyID_GotFocus;
                    keyID.LostFocus += keyID_LostFocus;
                    keyID.Initialized += keyID_Initialized;
                    keyID.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 5);
                    fundContainer.Items.Add(keyID);

                    keySecret.VerticalAlignment = VerticalAlignment.Bottom;
                    keySecret.HorizontalAlignment = HorizontalAlignment.Center;
                    keySecret.Name = "keySecret";
                    keySecret.Width = 490;
                    keySecret.Height = 23;
                    keySecret.BringIntoView();
                    keySecret.Visibility = Visibility.Visible;
                    keySecret.GotFocus += keySecret_GotFocus;
                    keySecret.LostFocus += keySecret_LostFocus;
                    keySecret.Initialized += keySecret_Initialized;
                    keySecret.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 5);
                    fundContainer.Items.Add(keySecret);

                    channel.VerticalAlignment = VerticalAlignment.Bottom;
                    channel.HorizontalAlignment = HorizontalAlignment.Center;
                    channel.Name = "channel";
                    channel.Width = 490;
                    channel.Height = 23;
                    channel.BringIntoView();
                    channel.Visibility = Visibility.Visible;
                    channel.GotFocus += channel_GotFocus;
                    channel.LostFocus += channel_LostFocus;
                    channel.Initialized += channel_Initialized;
                    channel.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 5);
                    fundContainer.Items.Add(channel);

                    serviceUri.VerticalAlignment = VerticalAlignment.Bottom;
                    serviceUri.HorizontalAlignment = HorizontalAlignment.Center;
                    serviceUri.Name = "serviceUri";
                    serviceUri.Width = 490;
                    serviceUri.Height = 23;
                    serviceUri.BringIntoView();
                    serviceUri.Visibility = Visibility.Visible;
                    serviceUri.GotFocus += serviceUri_GotFocus;
                    serviceUri.LostFocus += serviceUri_LostFocus;
                    serviceUri.Initialized += serviceUri_Initialized;
                    serviceUri.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 20);
                    fundContainer.Items.Add(serviceUri);

                    // Save passes the current text of the nine fields together with the identity
                    // values captured when this window was built. SaveAVC replaces those identity
                    // values from the booking current at save time.
                    SmartCustomToolbarButton saveBtn = new SmartCustomToolbarButton();
                    saveBtn.ButtonContentDefault = "Save";
                    saveBtn.Content = "Save";
                    saveBtn.MaxWidth = 100;
                    saveBtn.MinWidth = 100;
                    saveBtn.Width = 100;
                    saveBtn.MaxHeight = 30;
                    saveBtn.MinHeight = 30;
                    saveBtn.Height = 30;
                    saveBtn.ButtonContentSelected = saveBtn.ButtonContentDefault;
                    saveBtn.ButtonContentHover = new TextBlock(new Bold(new Run("Save")));
                    saveBtn.BorderThickness = new Thickness { Top = 1.0, Bottom = 1.0, Left = 1.0, Right = 1.0 };
                    saveBtn.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 5);
                    // The lambda captures the local fundWindow so it can pass it by ref, and that
                    // local keeps referring to this window for as long as the window lives.
                    saveBtn.Command = new RelayCommand(o =>
                    {
                        SaveAVC(ref fundWindow, fundingAccount.Text, fundingAccountName.Text, productID.Text, clientID.Text, clientSecret.Text, keyID.Text, keySecret.Text, channel.Text, serviceUri.Text,
                            IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, CreatorSignOnAgency, TicketingCurrency);
                    });
                    fundContainer.Items.Add(saveBtn);

                    SmartCustomToolbarButton closeBtn = new SmartCustomToolbarButton();
                    closeBtn.ButtonContentDefault = "Close";
                    closeBtn.Content = "Close";
                    closeBtn.MaxWidth = 100;
                    closeBtn.MinWidth = 100;
                    closeBtn.Width = 100;
                    closeBtn.MaxHeight = 30;
                    closeBtn.MinHeight = 30;
                    closeBtn.Height = 30;
                    closeBtn.ButtonContentSelected = closeBtn.ButtonContentDefault;
                    closeBtn.ButtonContentHover = new TextBlock(new Bold(new Run("Close")));
                    closeBtn.BorderThickness = new Thickness { Top = 1.0, Bottom = 1.0, Left = 1.0, Right = 1.0 };
                    closeBtn.Margin = new Thickness(left: 0, top: 0, right: 0, bottom: 7);
                    closeBtn.Command = new RelayCommand(o =>
                    {
                        CloseAVC(ref fundWindow);
                    });
                    fundContainer.Items.Add(closeBtn);

                    Label label = new Label();
                    label.VerticalAlignment = VerticalAlignment.Bottom;
                    label.HorizontalAlignment = HorizontalAlignment.Center;
                    label.Name = "credentialInfo";
                    label.Content = "IMPORTANT:-Input precisely. Corretions on saved data required back office support.";
                    label.Width = 490;
                    label.Height = 33;
                    label.BringIntoView();
                    label.Visibility = Visibility.Visible;
                    label.FontSize = 13;
                    label.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Crimson);
                    fundContainer.Items.Add(label);

                    fundContainer.HorizontalAlignment = HorizontalAlignment.Center;
                    fundContainer.HorizontalContentAlignment = HorizontalAlignment.Right;
                    fundContainer.VerticalAlignment = VerticalAlignment.Bottom;
                    fundContainer.MaxWidth = 515;
                    fundContainer.MinWidth = 515;
                    fundContainer.MaxHeight = 481;
                    fundContainer.MinHeight = 481;
                    fundContainer.BorderThickness = new Thickness { Top = 1.0, Bottom = 1.0, Left = 1.0, Right = 1.0 };
                    fundContainer.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.LemonChiffon);
                    fundContainer.BringIntoView();
                    fundContainer.Visibility = Visibility.Visible;

                    // The new window takes smartWindow's owner, so it has the same owner as the
                    // report window.
                    fundWindow.Title = "AVC funding A/c Configuration";
                    fundWindow.Owner = smartWindow.Owner;
                    // Every close request is cancelled, so the window can only be hidden, by Save
                    // or Close, and it stays registered for the reuse branch below.
                    fundWindow.Closing += (object o, System.ComponentModel.CancelEventArgs arg) =>
                    {
                    // Cancel window closing.
                    arg.Cancel = true;
                    };
                    fundWindow.Width = 515;
                    fundWindow.Height = 525;
                    fundWindow.Content = fundContainer;

                    fundWindow.Show();
                }
                else
                {
                    // The window is looked up again by ID, because the fundWindow local from the
                    // build branch is out of scope here.
                    var fundWindow = UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "fundWindow");
                    fundWindow.Show();
                }
            }
        }

    }
}
