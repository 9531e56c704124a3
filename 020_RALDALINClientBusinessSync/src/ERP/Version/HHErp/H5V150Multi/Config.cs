/*
 * Declares Config for H5V150Multi on top of H7V150Multi.Config, changing only how ledgers are
 * listed.
 */
using System;
using System.Collections.Generic;

using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.Utils;
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.Config;
using RALDALIN.Client.Infrastructure.Extension;
using System.Security.Cryptography;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HHErp.H5V150Multi
{
    public class Config : H7V150Multi.Config
    {
        /// <summary>
        /// Ignores the server, user and password and returns a new empty list, so no ledgers are
        /// reported.
        /// </summary>
        public override List<ZTModel> GetAccounting(string dbServer, string dbUser, string dbPsw)
        {
            return new List<ZTModel>();
        }
    }
}
