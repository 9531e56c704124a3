/*
 * Sends the log entry as one email per address in the trace configuration, with the caption as
 * subject and the content text as body; an empty address list sends nothing.
 */
using RALDALIN.Client.Infrastructure.Config;

namespace RALDALIN.Client.Infrastructure.Log
{
    public class EmailWriter:ILogWriter
    {
        public void Write(LogParams logParams, TraceConfig trace)
        {
            for (int i = 0; i < trace.Emails.Count; i++)
            {
                NetHelper.SendEmail(trace.Emails[i].Email, logParams.Caption, logParams.Content.ToString());
            }
        }

    }
}
