// Stand-in for Travelport Smartpoint (the host program): the booking viewer and the host's toolbar buttons.
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Travelport.Smartpoint.Common;
using Travelport.TravelData;

namespace Travelport.Smartpoint.Controls
{
    public class SmartpointUserControl : UserControl
    {
        public SmartpointConnection Connection { get; set; }
    }

    // Its DataContext is the SmartpointUserControl whose Connection holds the HostUserSettings.
    public class PnrViewerControl : UserControl
    {
        public BookingFile BookingFile { get; set; }
        public ObservableCollection<SmartPnrContextualToolbarButton> PnrContextualToolbar { get; } = new ObservableCollection<SmartPnrContextualToolbarButton>();
    }

    public class SmartCustomToolbarButton : Button
    {
        public object ButtonContentDefault { get; set; }
        public object ButtonContentSelected { get; set; }
        public object ButtonContentHover { get; set; }
    }

    public class SmartPnrContextualToolbarButton : Button
    {
    }
}
