/*
 * V992 account-type class that inherits V991 behaviour without changes.
 */
using RALDALIN.Client.Model;
using System;
using System.Data.SqlClient;

namespace RALDALIN.Client.Business.Sync.ERP.Version.A8.V992
{
    public class AType : A8.V991.AType
    {
        public AType()
            : base()
        {
        }
    }
}
