/*
 * Reply to the status call; the client checks only Status and whether Data is present, never
 * Data.STATUS.
 */
using System.Collections.Generic;

namespace DorvaRen
{
    public class GetSetStatusResponse
    {
        public SetStatusData Data { get; set; }
        public List<object> DataTable { get; set; }
        public string Status { get; set; }
    }
    public class SetStatusData
    {
        public string STATUS { get; set; }
    }
}
