/*
 * Uses the shared product extraction logic unchanged for V82; the class adds no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.V82
{
    public class ExtractProduct : Base.ExtractProduct
    {
    }

}
