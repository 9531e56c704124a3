/*
 * Online128 order sync inherits V127 Order unchanged, including its detail insert into table
 * bakdly.
 */
using System;
using RALDALIN.Client.Model;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.V127;
using RALDALIN.Client.Business.Sync.ERP.Version.HH.Base;

namespace RALDALIN.Client.Business.Sync.ERP.Version.HH.Online128
{
    public class Order : V127.Order
    {
    }
}
