/*
 * Uses the shared stock extraction logic unchanged for V82, adding no members.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.ZYJS.V82
{
    public class ExtractStock : Base.ExtractStock
    {

    }
}
