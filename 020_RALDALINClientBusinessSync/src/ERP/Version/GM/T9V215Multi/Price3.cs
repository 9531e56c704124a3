/*
 * Uses the T9V210 Price3 behaviour unchanged in T9V215Multi; nothing is added or overridden.
 */
using RALDALIN.Client.Business.Sync.CustomEx;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;


namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V215Multi
{
    public class Price3 : global::RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V210.Price3
    {

    }
}
