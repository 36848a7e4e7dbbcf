/*
 * Same shape as AVCUpdateResponse: a Data object, an object array and a status.
 */
using System;

namespace DorvaRen
{
    public class GetConversion
    {
        public Data Data { get; set; }
        public Object[] DataTable { get; set; }

        public string Status { get; set; }
    }
}
