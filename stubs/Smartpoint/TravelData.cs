// Stand-in for Travelport Smartpoint (the host program): the booking file as the host hands it to the plug-in.
using System;
using System.Collections.Generic;

namespace Travelport.TravelData
{
    public enum Gds
    {
        Galileo
    }

    public enum PassengerType
    {
        ADULT
    }

    public enum TypeOfPayment
    {
        Cash
    }

    public class BookingFile
    {
        public string RecordLocator { get; set; }
        public string CurrentAgencySignOnIdentifier { get; set; }
        public string CreatorSignOn { get; set; }
        public string OwningAgencyName { get; set; }
        public bool FareDataExistsInd { get; set; }
        public bool PnrbfTicketExists { get; set; }
        public bool IsElectronicMiscDocListExists { get; set; }
        public FormOfPayment FormOfPayment { get; set; }
        public TicketIssue TicketIssue { get; set; } = new TicketIssue();
        public List<Passenger> Passengers { get; set; } = new List<Passenger>();
        public List<AirSegment> AirSegments { get; set; } = new List<AirSegment>();
        public List<FiledFare> FiledFares { get; set; } = new List<FiledFare>();
    }

    public class Passenger
    {
        public int PassengerNumber { get; set; }
        public PassengerType PassengerType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
    }

    public class AirSegment
    {
        public Carrier Carrier { get; set; }
    }

    public class Carrier
    {
        public string Code { get; set; }
    }

    public class FiledFare
    {
        public List<FormOfPayment> FormOfPayments { get; set; } = new List<FormOfPayment>();
        public List<Fare> Fares { get; set; } = new List<Fare>();
    }

    public class Fare
    {
        public List<Passenger> Passengers { get; set; } = new List<Passenger>();
        public double TotalAmount { get; set; }
        public string TotalAmountCurrency { get; set; }
    }

    public class FormOfPayment
    {
        public TypeOfPayment TypeOfPayment { get; set; }
    }

    public class TicketIssue
    {
        public DateTime ActionDateTime { get; set; }
    }
}
