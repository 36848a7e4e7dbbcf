/*
 * Request body for the authentication call: AuthInput carries client id, secret and grant type,
 * wrapped together with a MethodName.
 */
using System;

namespace DorvaRen
{
    [Serializable]
    public class AuthInput
    {
        public string client_Id { get; set; }
        public string client_secret { get; set; }
        public string grant_type { get; set; }
    }

    [Serializable]
    public class AuthTockenRequest
    {
        public AuthInput Input { get; set; }
        public string MethodName { get; set; }
    }

}
