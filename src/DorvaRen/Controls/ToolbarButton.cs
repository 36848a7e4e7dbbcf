using System.Windows.Controls;
using Travelport.Smartpoint.Controls;

namespace DorvaRen
{
    /// <summary>
    /// "Ticket FOP" button on the booking's toolbar.
    /// </summary>
    public class ToolbarButton : SmartPnrContextualToolbarButton
    {
        public ToolbarButton()
        {
            // The card art is not part of the sources: a blank placeholder stands in for it.
            Content = new Image();
        }
    }

    /// <summary>
    /// "EMD FOP" button on the booking's toolbar.
    /// </summary>
    public class ToolbarFOPButton : ToolbarButton
    {
    }
}
