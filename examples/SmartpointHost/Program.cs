// Does Smartpoint's part for the plug-in, and no more: the Smartpoint stand-in is given what Smartpoint holds when an
// agent of a Kuwaiti agency has a booking open; the real Plugin is created, Execute() called and Smartpoint-ready
// raised as Smartpoint does; then the WPF application runs, so that the plug-in's own buttons and windows appear.
// "Display booking" raises booking-displayed, as Smartpoint does when the agent displays the booking again.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DorvaRen;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.Smartpoint.Helpers.PNR;
using Travelport.Smartpoint.Helpers.UI;
using Travelport.TravelData;

namespace SmartpointHost
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };

            HostUserSettings settings = new HostUserSettings
            {
                CurrentPcc = "7KW1",
                CurrentAgencyInformation = new AgencyInformation { IsoCountryCode = "KW", AAAandAATInformation = new AAAandAATInformation { AatCurrency = new Currency { Code = "KWD" } } }
            };
            Passenger adult = new Passenger { PassengerNumber = 1, PassengerType = PassengerType.ADULT, FirstName = "JOHN", LastName = "SMITH", FullName = "SMITH/JOHN" };
            BookingFile booking = new BookingFile
            {
                RecordLocator = "ABC123",
                CurrentAgencySignOnIdentifier = "ZZAG",
                CreatorSignOn = "ZZAG",
                OwningAgencyName = "DORVA TRAVEL",
                FareDataExistsInd = true,
                TicketIssue = new TicketIssue { ActionDateTime = DateTime.Now.AddDays(1) },
                Passengers = { adult },
                AirSegments = { new AirSegment { Carrier = new Carrier { Code = "KU" } } },
                FiledFares = { new FiledFare { Fares = { new Fare { TotalAmount = 125.5, TotalAmountCurrency = "KWD", Passengers = { adult } } } } }
            };
            PnrViewerControl pnrViewer = new PnrViewerControl
            {
                BookingFile = booking,
                DataContext = new SmartpointUserControl { Connection = new SmartpointConnection { HostUserSettings = settings } }
            };
            pnrViewer.Content = new ItemsControl { ItemsSource = pnrViewer.PnrContextualToolbar };
            UIHelper.Instance.CurrentPnrViewerControl = pnrViewer;
            CoreHelper.Instance.HostResponses["*DAS"] = new List<string>
            {
                "ADDITIONAL SERVICES DATA - ABC123",
                "EMD ISSUANCE",
                "NO  NAME         SVC   RFIC  TAX  AMOUNT  CUR  DATE   OFFICE",
                "1   SMITH/JOHN   XBAG  C     CD   15.000  KWD  10DEC  7KW1"
            };

            StackPanel desktop = new StackPanel();
            desktop.Children.Add(new ItemsControl { ItemsSource = UIHelper.Instance.CurrentSmartTerminalWindow.DraggableToolbarVisible });
            Button displayBooking = new Button { Content = "Display booking" };
            displayBooking.Click += (sender, e) => PnrHelper.Instance.RaiseBookingFileDisplayed(pnrViewer);
            desktop.Children.Add(displayBooking);
            desktop.Children.Add(pnrViewer);
            Window smartpoint = new Window { Title = "Smartpoint (stand-in): " + booking.RecordLocator, Width = 800, Height = 240, Content = desktop };

            Plugin plugin = new Plugin();
            plugin.Execute();
            CoreHelper.Instance.RaiseSmartpointReady();

            application.Run(smartpoint);
        }
    }
}
