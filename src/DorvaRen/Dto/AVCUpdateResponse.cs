/*
 * Holds a Data object, an untyped object array and a status string, with no base class.
 */
using System;
using System.Data;

namespace DorvaRen
{
    public class AVCUpdateResponse
    {
        public Data Data { get; set; }

        public Object[] DataTable { get; set; }
        public string Status { get; set; }
    }
}
