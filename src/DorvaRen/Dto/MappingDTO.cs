/*
 * A plain key-value record that also carries the sign-on, PCC, sign-on name, country and currency
 * it belongs to.
 */
namespace DorvaRen
{
    internal class MappingDTO
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string SignonId { get; set; }
        public string SignonPcc { get; set; }
        public string SignonName { get; set; }
        public string CountryCode { get; set; }
        public string CurrencyCode { get; set; }
    }
}
