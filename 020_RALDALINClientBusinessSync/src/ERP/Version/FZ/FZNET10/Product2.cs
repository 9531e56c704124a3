/*
 * Reuses the FZNET97 product behaviour as is for FZNET10; the class declares no members of its
 * own.
 */
using System;

using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
    public class Product2:FZNET97.Product2
    {
        

    }
}
