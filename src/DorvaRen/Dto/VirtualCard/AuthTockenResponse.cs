/*
 * Deserialized authentication reply: the client reads Data.ACCESS_TOKEN as its bearer token and
 * treats Status "000" as success.
 */
using System;

namespace DorvaRen
{
    [Serializable]
    public class AuthData
    {
        public string ACCESS_TOKEN { get; set; }
        public string EXPIRES_IN { get; set; }
        public string TOKEN_TYPE { get; set; }
    }

    public class AuthTockenResponse
    {
        public AuthData Data { get; set; }
        public object DataTable { get; set; }
        public string Status { get; set; }
    }

}
