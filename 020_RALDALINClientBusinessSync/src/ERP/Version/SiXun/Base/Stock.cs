/*
 * Declares an empty Stock class that adds no members to IStock.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.SiXun.Base
{
    public class Stock : IStock
    {
    }
}
