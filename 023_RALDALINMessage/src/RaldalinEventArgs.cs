/*
 * Carries a message to event handlers and lets any handler mark it failed; the flag starts false
 * and, once set, stays set.
 */
using System;

namespace RALDALIN.Message
{
    public class RaldalinEventArgs : EventArgs
    {
        public RaldalinMessage message { get; internal set; }
        private bool failed;

        public RaldalinEventArgs (RaldalinMessage msg)
        {
            this.message = msg;
        }

        public void Fail()
        {
            this.failed = true;
        }

        public bool isFailed()
        {
            return failed;
        }
    }
}
