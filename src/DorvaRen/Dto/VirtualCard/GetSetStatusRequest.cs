/*
 * MethodName plus Input; the client reuses it for several service methods.
 */
namespace DorvaRen
{
    public class GetSetStatusRequest
    {
        public string MethodName { get; set; }
        public Input Input { get; set; }
    }
}
