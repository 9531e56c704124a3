/*
 * Declares the V992 WMS class, which inherits V991.WMS and only chains to its constructor.
 */
using System;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class WMS : V991.WMS
    {
        public WMS()
            : base()
        {

        }

    }

}
