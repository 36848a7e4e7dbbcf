/*
 * Request body pairing a MethodName with the shared Input payload.
 */
namespace DorvaRen
{
    public class Create_VCNRequest
    {
        public string MethodName { get; set; }
        public Input Input { get; set; }
    }
}
