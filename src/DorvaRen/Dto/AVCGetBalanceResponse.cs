/*
 * Extends VCNResponseDto with a Data property and an untyped object array.
 */
using System;
using System.Data;

namespace DorvaRen
{
    public class AVCGetBalanceResponse : VCNResponseDto
    {
        public Data Data { get; set; }

        public Object[] DataTable { get; set; }
    }
}
