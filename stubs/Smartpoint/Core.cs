// Stand-in for Travelport Smartpoint (the host program): its events and the host connection. Host commands are
// recorded and answered from what the host was given in HostResponses; nothing reaches a real host.
using System;
using System.Collections.Generic;
using Travelport.Smartpoint.Common;
using Travelport.Smartpoint.Controls;
using Travelport.TravelData;

namespace Travelport.Smartpoint.Helpers.Core
{
    public class CoreHelperEventArgs : EventArgs
    {
    }

    public class TerminalEventArgs : EventArgs
    {
        public SmartpointConnection Connection { get; set; }
        public List<string> TerminalResponse { get; set; }
    }

    public class TerminalCommunication
    {
        public event EventHandler<TerminalEventArgs> OnTerminalResponse;

        internal void RaiseTerminalResponse(TerminalEventArgs args)
        {
            OnTerminalResponse?.Invoke(this, args);
        }
    }

    public sealed class CoreHelper
    {
        public static CoreHelper Instance { get; } = new CoreHelper();

        public event EventHandler<CoreHelperEventArgs> OnSmartpointReady;

        // Smartpoint raises ready once it has started; a host that stands in for it calls this.
        public void RaiseSmartpointReady()
        {
            OnSmartpointReady?.Invoke(this, new CoreHelperEventArgs());
        }

        public TerminalCommunication TerminalCommunication { get; } = new TerminalCommunication();

        public Dictionary<string, List<string>> HostResponses { get; } = new Dictionary<string, List<string>>();

        public List<string> SentCommands { get; } = new List<string>();

        public List<string> SendHostCommand(string command, object teControl, bool showInTerminal)
        {
            SentCommands.Add(command);
            List<string> response;
            HostResponses.TryGetValue(command, out response);
            if (showInTerminal)
            {
                TerminalCommunication.RaiseTerminalResponse(new TerminalEventArgs { Connection = new SmartpointConnection { LastEntry = command }, TerminalResponse = response });
            }
            return response;
        }
    }
}

namespace Travelport.Smartpoint.Helpers.PNR
{
    public class BookingFileDisplayedEventArgs : EventArgs
    {
        public BookingFile BookingFile { get; set; }
    }

    public sealed class PnrHelper
    {
        public static PnrHelper Instance { get; } = new PnrHelper();

        public event EventHandler<BookingFileDisplayedEventArgs> OnBookingFileDisplayed;

        // Smartpoint raises this from the control that displays a booking; a host that stands in for it calls this.
        public void RaiseBookingFileDisplayed(PnrViewerControl pnrViewer)
        {
            OnBookingFileDisplayed?.Invoke(pnrViewer, new BookingFileDisplayedEventArgs { BookingFile = pnrViewer.BookingFile });
        }
    }
}
