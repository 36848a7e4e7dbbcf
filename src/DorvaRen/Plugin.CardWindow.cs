/*
 * Shows the virtual card window or, if that is not possible, a funding account setup window. If
 * the stored credential list has an entry matching the sign-on ID, PCC and country code, the card
 * window's buttons are set for the state of its DataContext and the window is shown modally.
 * Otherwise a warning is shown and a single "fundWindow" is built, or an existing one is re-shown.
 * That window holds input fields, a funding account grid with Add and Remove buttons, and Save and
 * Close commands. The input boxes and the grid are shared class fields, so SaveAVC receives their
 * text as it stands when Save is clicked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Travelport.MvvmHelper;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.UI;

namespace DorvaRen
{
    public sealed partial class Plugin : HostPlugin
    {
        /// <summary>
        /// Both branches end by showing a window: the card window modally, or the funding setup
        /// window non-modally. The sign-on PCC, agency and ticketing currency are not used for the
        /// card window. In the setup branch they are passed on to SaveAVC, together with the card
        /// window.
        /// </summary>
        void InitAVC(String IsoCountryCode, String CreatorSignOn, String CreatorSignOnPcc, String CreatorSignOnAgency, String TicketingCurrency, ISmartpointWindow smartWindow)
        {
            // A credential matches only when all three of PCC, sign-on ID and country code are
            // equal. If CYVIVOCredentials.Value is null, the null-conditional makes the whole test
            // null, so control falls to the setup branch as if no match were found.
            if (VirtualCardClient.CYVIVOCredentials.Value?.FirstOrDefault(Credentials => Credentials.SignonPcc == CreatorSignOnPcc && Credentials.SignonId == CreatorSignOn && Credentials.CountryCode == IsoCountryCode) != null)
            {
                // The 'as' cast gives null when the window content is some other control. Both
                // name-specific blocks are then skipped, but ShowDialog below still runs.
                CyvivoVirtualCard apVirtualCard = smartWindow.Content as CyvivoVirtualCard;
                // The "tmu" window uses the non-FOP Create/Apply pair. In every case below,
                // exactly one of the four buttons is left visible.
                if (smartWindow.Name == "Window_tmuWindow" && apVirtualCard != null)
                {
                    // An empty string DataContext means no card yet. The holder, number and expiry
                    // labels are reset to their blank captions and only Create is shown. The type
                    // test compares the runtime type's short name, so a System.String matches as
                    // "string".
                    if (smartWindow.DataContext != null && smartWindow.DataContext.GetType().Name.ToLower().Equals("string") && smartWindow.DataContext.ToString().Equals(""))
                    {
                        smartWindow.DataContext = "";
                        apVirtualCard.cardHolder.Text = "NAME  :";
                        apVirtualCard.cardNumber.Text = "";
                        apVirtualCard.cardExpiry.Text = "Expiry :";
                        apVirtualCard.CreateCRVButton.Visibility = Visibility.Visible;
                        apVirtualCard.ApplyCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.CreateFOPCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.ApplyFOPCRVButton.Visibility = Visibility.Collapsed;
                        // A default funding currency is picked only when the list has items and
                        // nothing is selected yet, so an earlier choice by the user is kept.
                        if (apVirtualCard.cyvivoFundingCurrency.HasItems && apVirtualCard.cyvivoFundingCurrency.SelectedIndex < 0)
                        {
                            apVirtualCard.cyvivoFundingCurrency.SelectedIndex = 0;
                        }
                    }
                    else if (smartWindow.DataContext != null && smartWindow.DataContext.GetType().Name.ToLower().Equals("string") && smartWindow.DataContext.ToString() != "")
                    {
                        apVirtualCard.CreateCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.ApplyCRVButton.Visibility = Visibility.Visible;
                        apVirtualCard.CreateFOPCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.ApplyFOPCRVButton.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        apVirtualCard.CreateCRVButton.Visibility = Visibility.Visible;
                        apVirtualCard.ApplyCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.CreateFOPCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.ApplyFOPCRVButton.Visibility = Visibility.Collapsed;
                        if (apVirtualCard.cyvivoFundingCurrency.HasItems && apVirtualCard.cyvivoFundingCurrency.SelectedIndex < 0)
                        {
                            apVirtualCard.cyvivoFundingCurrency.SelectedIndex = 0;
                        }
                    }
                }
                // Mirrors the "tmu" block, but drives the FOP Create/Apply pair instead. When the
                // content is a CyvivoVirtualCard, the two name tests are independent, and a window
                // with another name gets no button changes.
                if (smartWindow.Name == "Window_fopWindow" && apVirtualCard != null)
                {
                    if (smartWindow.DataContext != null && smartWindow.DataContext.GetType().Name.ToLower().Equals("string") && smartWindow.DataContext.ToString().Equals(""))
                    {
                        smartWindow.DataContext = "";
                        apVirtualCard.cardHolder.Text = "NAME  :";
                        apVirtualCard.cardNumber.Text = "";
                        apVirtualCard.cardExpiry.Text = "Expiry :";
                        apVirtualCard.CreateCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.ApplyCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.CreateFOPCRVButton.Visibility = Visibility.Visible;
                        apVirtualCard.ApplyFOPCRVButton.Visibility = Visibility.Collapsed;
                        if (apVirtualCard.cyvivoFundingCurrency.HasItems && apVirtualCard.cyvivoFundingCurrency.SelectedIndex < 0)
                        {
                            apVirtualCard.cyvivoFundingCurrency.SelectedIndex = 0;
                        }
                    }
                    else if (smartWindow.DataContext != null && smartWindow.DataContext.GetType().Name.ToLower().Equals("string") && smartWindow.DataContext.ToString() != "")
                    {
                        apVirtualCard.CreateCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.ApplyCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.CreateFOPCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.ApplyFOPCRVButton.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        apVirtualCard.CreateCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.ApplyCRVButton.Visibility = Visibility.Collapsed;
                        apVirtualCard.CreateFOPCRVButton.Visibility = Visibility.Visible;
                        apVirtualCard.ApplyFOPCRVButton.Visibility = Visibility.Collapsed;
                        if (apVirtualCard.cyvivoFundingCurrency.HasItems && apVirtualCard.cyvivoFundingCurrency.SelectedIndex < 0)
                        {
                            apVirtualCard.cyvivoFundingCurrency.SelectedIndex = 0;
                        }
                    }
                }

                // ShowDialog is modal, so InitAVC does not return until the card window closes.
                smartWindow.ShowDialog();
            }
            else
            {
                UIHelper.Instance.ShowMessageBox("WARNING", new List<string>() { "AVC funding A/c not found for signon Pcc:" + CreatorSignOnPcc + ". Please configure a funding A/c." }, MessageBoxImage.Warning);

                // Runs before the setup window is checked for, so this happens both when a new
                // window is created and when an existing one is re-shown.
                resetCredentialFields() ;

                // Setup windows are looked up by the ID "fundWindow", which is the same ID passed
                // to CreateNewSmartpointWindow just below.
                if (UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "fundWindow") == null)
                {
                    ISmartpointWindow fundWindow = UIHelper.Instance.CreateNewSmartpointWindow("fundWindow");

                    // An ItemsControl stacks its items vertically in the order added: the account
                    // fields, the grid, the credential fields, Save, Close, and then the notice
                    // label.
                    ItemsControl all = new ItemsControl();

                    // Each input box follows the same pattern: a 490 by 23 box, centred, with
                    // focus and initialization handlers attached. The handlers are attached here,
                    // when a new window is built.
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
                    fundingAccount.Margin = new Thickness(0, 5, 0, 5);
                    all.Items.Add(fundingAccount);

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
                    fundingAccountName.Margin = new Thickness(0, 0, 0, 5);
                    all.Items.Add(fundingAccountName);

                    //Configure the funding account datagrid
                    gridAVCFundingAC.Width = 490;
                    gridAVCFundingAC.MaxWidth = 490;
                    gridAVCFundingAC.MinWidth = 490;
                    gridAVCFundingAC.Height = 100;
                    gridAVCFundingAC.MaxHeight = 100;
                    gridAVCFundingAC.MinHeight = 100;
                    gridAVCFundingAC.ColumnHeaderHeight = 25;

                    //Create columns
                    gridAVCFundingAC.Columns.Add(new DataGridTextColumn
                    {
                        Header = "FundingId",
                        Width = 0,
                        Binding = new Binding("fundingId"),
                        Visibility = Visibility.Collapsed
                    });

                    // The visible column widths sum with the button column to 140 + 180 + 100 + 67
                    // = 487, which fits inside the grid's 490.
                    gridAVCFundingAC.Columns.Add(new DataGridTextColumn
                    {
                        Header = "Funding A/c#",
                        Width = 140,
                        Binding = new Binding("fundingAccount")
                    });

                    gridAVCFundingAC.Columns.Add(new DataGridTextColumn
                    {
                        Header = "Funding A/c Name",
                        Width = 180,
                        Binding = new Binding("fundingAccountName")
                    });

                    gridAVCFundingAC.Columns.Add(new DataGridTextColumn
                    {
                        Header = "Currency Code",
                        Width = 100,
                        Binding = new Binding("fundingCurrency")
                    });

                    gridAVCFundingAC.ColumnHeaderStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader)) { Setters = { new Setter(Control.BackgroundProperty, new SolidColorBrush(Colors.LightBlue)) } };
                    // With CanUserAddRows off, the grid has no blank new-item row, so rows are
                    // added only through the Add header button. With AutoGenerateColumns off, only
                    // the columns defined here appear, not one per property of the bound items.
                    gridAVCFundingAC.CanUserAddRows = false;
                    gridAVCFundingAC.AutoGenerateColumns = false;

                    //Second, 'REMOVE Button Column'
                    DataTemplate dtForRemoveAC = new DataTemplate();
                    // The FrameworkElementFactory is a template, so every row gets its own Remove
                    // button. Each button raises RemoveFundingId_Click.
                    FrameworkElementFactory btnRemoveAC = new FrameworkElementFactory(typeof(SmartCustomToolbarButton));
                    btnRemoveAC.SetValue(SmartCustomToolbarButton.NameProperty, "Remove");
                    btnRemoveAC.SetValue(SmartCustomToolbarButton.ContentProperty, "Remove");
                    btnRemoveAC.AddHandler(SmartCustomToolbarButton.ClickEvent, new RoutedEventHandler(RemoveFundingId_Click));
                    dtForRemoveAC.VisualTree = btnRemoveAC;

                    //First, 'ADD Button Header'
                    DataTemplate dtForAddHeaderAC = new DataTemplate();
                    // The Add button sits in the column header rather than in a row, so it appears
                    // once regardless of how many rows exist.
                    FrameworkElementFactory btnAddAC = new FrameworkElementFactory(typeof(SmartCustomToolbarButton));
                    btnAddAC.SetValue(SmartCustomToolbarButton.NameProperty, "Add");
                    btnAddAC.SetValue(SmartCustomToolbarButton.ContentProperty, "      Add      ");
                    btnAddAC.SetValue(SmartCustomToolbarButton.HorizontalContentAlignmentProperty, HorizontalAlignment.Center);
                    btnAddAC.AddHandler(SmartCustomToolbarButton.ClickEvent, new RoutedEventHandler(AddFundingId_Click));
                    dtForAddHeaderAC.VisualTree = btnAddAC;

                    // One template column carries both the Add header and the per-row Remove
                    // cells.
                    gridAVCFundingAC.Columns.Add(new DataGridTemplateColumn
                    {
                        Width = 67,
                        HeaderTemplate = dtForAddHeaderAC,
                        CellTemplate = dtForRemoveAC
                    });
                    all.Items.Add(gridAVCFundingAC);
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
                    productID.Margin = new Thickness(0, 0, 0, 5);
                    all.Items.Add(productID);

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
                    clientID.Margin = new Thickness(0, 0, 0, 5);
                    all.Items.Add(clientID);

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
                    clientSecret.Margin = new Thickness(0, 0, 0, 5);
                    all.Items.Add(clientSecret);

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
                    keyID.Margin = new Thickness(0, 0, 0, 5);
                    all.Items.Add(keyID);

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
                    keySecret.Margin = new Thickness(0, 0, 0, 5);
                    all.Items.Add(keySecret);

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
                    channel.Margin = new Thickness(0, 0, 0, 5);
                    all.Items.Add(channel);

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
                    // The larger bottom margin (20 instead of 5) separates the last input from the
                    // Save and Close buttons.
                    serviceUri.Margin = new Thickness(0, 0, 0, 20);
                    all.Items.Add(serviceUri);

                    SmartCustomToolbarButton btnSaveAC = new SmartCustomToolbarButton()
                    {
                        ButtonContentDefault = "Save",
                        Content = "Save",
                        MaxWidth = 100,
                        MinWidth = 100,
                        Width = 100,
                        MaxHeight = 30,
                        MinHeight = 30,
                        Height = 30,
                        ButtonContentSelected = "Save",
                        ButtonContentHover = new TextBlock(new Bold(new Run("Save"))),
                        BorderThickness = new Thickness { Top = 1, Bottom = 1, Left = 1, Right = 1},
                        Margin = new Thickness(0,0,0,5),
                        Command = new RelayCommand(
                           o =>
                           {
                               // The .Text values are read when Save is clicked, not when the
                               // window is built, so current input is passed. fundWindow is a
                               // captured local passed by ref, so SaveAVC can reassign the
                               // variable that this closure and the Close command share.
                               SaveAVC(ref fundWindow, fundingAccount.Text, fundingAccountName.Text, productID.Text, clientID.Text, clientSecret.Text, keyID.Text, keySecret.Text, channel.Text, serviceUri.Text, IsoCountryCode, CreatorSignOn, CreatorSignOnPcc, CreatorSignOnAgency, TicketingCurrency, smartWindow);
                           })
                    };
                    all.Items.Add(btnSaveAC);

                    SmartCustomToolbarButton btnCloseAC = new SmartCustomToolbarButton()
                    {
                        ButtonContentDefault = "Close",
                        Content = "Close",
                        MaxWidth = 100,
                        MinWidth = 100,
                        Width = 100,
                        MaxHeight = 30,
                        MinHeight = 30,
                        Height = 30,
                        ButtonContentSelected = "Close",
                        ButtonContentHover = new TextBlock(new Bold(new Run("Close"))),
                        BorderThickness = new Thickness { Top = 1, Bottom = 1, Left = 1, Right = 1 },
                        Margin = new Thickness(0, 0, 0, 7),
                        Command = new RelayCommand(
                           o =>
                           {
                               // Passes the same captured fundWindow variable by ref as the Save
                               // command does.
                               CloseAVC(ref fundWindow);
                           })
                    };
                    all.Items.Add(btnCloseAC);

                    //Additional info
                    Label credentialInfo = new Label();

                    credentialInfo.VerticalAlignment = VerticalAlignment.Bottom;
                    credentialInfo.HorizontalAlignment = HorizontalAlignment.Center;
                    credentialInfo.Name = "credentialInfo";
                    // This notice is the last item, so it appears below the Save and Close
                    // buttons.
                    credentialInfo.Content = "IMPORTANT:-Input precisely. Corretions on saved data required back office support.";
                    credentialInfo.Width = 490;
                    credentialInfo.Height = 33;
                    credentialInfo.BringIntoView();
                    credentialInfo.Visibility = Visibility.Visible;
                    credentialInfo.FontSize = 13;
                    credentialInfo.Foreground=new SolidColorBrush(Colors.Crimson);
                    all.Items.Add(credentialInfo);

                    //  Display on a window:
                    all.HorizontalAlignment = HorizontalAlignment.Center;
                    all.HorizontalContentAlignment = HorizontalAlignment.Right;
                    all.VerticalAlignment = VerticalAlignment.Bottom;
                    // The content is fixed at 515 by 481 inside a window of 515 by 525.
                    all.MaxWidth = 515;
                    all.MinWidth = 515;
                    all.MaxHeight = 481;
                    all.MinHeight = 481;
                    all.BorderThickness = new Thickness { Top = 1, Bottom = 1, Left = 1, Right = 1 };
                    all.Background = new SolidColorBrush(Colors.LemonChiffon);
                    all.BringIntoView();
                    all.Visibility = Visibility.Visible;

                    //fundWindow
                    fundWindow.Title = "AVC funding A/c Configuration";
                    // The setup window gets the same owner as the card window, not the card window
                    // itself.
                    fundWindow.Owner = smartWindow.Owner;
                    // Every Closing request is cancelled, so the title-bar close button has no
                    // effect. Dismissing the window depends on code such as the Close command.
                    fundWindow.Closing += (o, arg) => { arg.Cancel = true; }; //To stop close window
                    fundWindow.Width = 515;
                    fundWindow.Height = 525;
                    fundWindow.Content = all;

                    // Show is non-modal, so InitAVC returns immediately and the card window is not
                    // shown on this path.
                    fundWindow.Show();
                }
                else
                {
                    // Here the earlier lookup found a window, so the repeated FirstOrDefault
                    // returns that same instance, which is shown again without being rebuilt.
                    UIHelper.Instance.SmartpointWindows.FirstOrDefault(tmu => tmu.SmartWindowID == "fundWindow").Show();
                }
            }
        }
    }

}
