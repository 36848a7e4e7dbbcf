/*
 * Card-creation reply; Status "000" with Data present counts as success.
 */
using System.Collections.Generic;

namespace DorvaRen
{
    public class Create_VCNResponse
    {
        public VCNData Data { get; set; }
        public List<object> DataTable { get; set; }
        public string Status { get; set; }
    }
}
