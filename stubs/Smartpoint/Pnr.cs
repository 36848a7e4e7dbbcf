// Stand-in for Travelport Smartpoint (the host program): host displays of the current booking, answered
// through CoreHelper.SendHostCommand.
using System.Collections.Generic;
using System.Windows.Documents;
using Travelport.Smartpoint.Controls.Pnr.Helper;
using Travelport.Smartpoint.Helpers.Core;
using Travelport.TravelData;

namespace Travelport.Smartpoint.Controls.Pnr.Helper
{
    public static class CurrentPNRSectionHelper
    {
        internal static List<string> DasResponse;

        public static List<string> GetCommandResponse(string command)
        {
            return CoreHelper.Instance.SendHostCommand(command, null, false);
        }

        public static List<string> GetDasResponse()
        {
            return DasResponse;
        }
    }
}

namespace Travelport.Smartpoint.Controls.Pnr.PnrDisplayActions
{
    public class AdditionalServiceDataDisplayAction
    {
        public AdditionalServiceDataDisplayAction(Gds gds, string command)
        {
            CurrentGds = gds;
            Command = command;
        }

        public BookingFile CurrentBookingFile { get; set; }
        public Gds CurrentGds { get; set; }
        public Span PnrSpanControl { get; set; }
        public string Command { get; set; }

        public void Submit(BookingFile bookingFile, Span span, object parameter)
        {
            CurrentPNRSectionHelper.DasResponse = CoreHelper.Instance.SendHostCommand(Command, null, false);
        }
    }
}
