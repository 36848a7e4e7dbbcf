// Stand-in for Travelport Smartpoint (the host program): the plug-in base class and the host's user settings.
using System;

namespace Travelport.Smartpoint.Common
{
    public abstract class HostPlugin
    {
        public abstract void Execute();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SmartPointPluginAttribute : Attribute
    {
        public string Developer { get; set; }
        public string Company { get; set; }
        public string Version { get; set; }
        public string Id { get; set; }
        public string Build { get; set; }
    }

    public class SmartpointConnection
    {
        public HostUserSettings HostUserSettings { get; set; }
        public string LastEntry { get; set; }
    }

    public class HostUserSettings
    {
        public bool IsCurrentSessionNull { get; set; }
        public string CurrentPcc { get; set; }
        public AgencyInformation CurrentAgencyInformation { get; set; }
    }

    public class AgencyInformation
    {
        public string IsoCountryCode { get; set; }
        public AAAandAATInformation AAAandAATInformation { get; set; }
    }

    public class AAAandAATInformation
    {
        public Currency AatCurrency { get; set; }
    }

    public class Currency
    {
        public string Code { get; set; }
    }
}
