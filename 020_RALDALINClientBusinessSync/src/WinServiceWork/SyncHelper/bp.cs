using System;

namespace RALDALIN.Client.Business.Sync.WinServiceWork.SyncHelper
{
    /// <summary>
    /// A pair that compares by value, so Distinct() counts distinct (number, id) pairs.
    /// </summary>
    internal class bp<T1, T2> : Tuple<T1, T2>
    {
        public bp(T1 item1, T2 item2) : base(item1, item2) { }
    }
}
