/*
 * Token-failure exception built on SymeViaException, passing -1 as its code.
 */
namespace RALDALIN.SDK.SymeVia
{
    public class SymeViaTokenExpireException : SymeViaException
    {
        public SymeViaTokenExpireException(string msg = "星河商贸专版token失效", int code = -1)
            : base(msg, -1)
        {

        }
    }
}
