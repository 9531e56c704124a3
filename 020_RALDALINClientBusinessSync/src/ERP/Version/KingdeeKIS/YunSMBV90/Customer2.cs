/*
 * Gives YunSMBV90 the YunV70 Customer2 behaviour as is, rather than the YunSMBV80 one.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunV70;
using RALDALIN.Client.Infrastructure.DataBase;
using System;
namespace RALDALIN.Client.Business.Sync.ERP.Version.KingdeeKIS.YunSMBV90
{
    public class Customer2 : YunV70.Customer2
    {

    }
}
