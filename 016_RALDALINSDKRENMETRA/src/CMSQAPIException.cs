/*
 * Exception that carries only a message, passed unchanged to the base Exception constructor.
 */
using System;
using RALDALIN.Client.Infrastructure;

namespace RALDALIN.SDK.RENMETRA
{
    public class CMSQAPIException : Exception
    {
        public CMSQAPIException(string msg) : base(msg) { }
    }
}
