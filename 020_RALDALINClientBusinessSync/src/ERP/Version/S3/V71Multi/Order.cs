/*
 * Reuses the V65Multi order handling for the V71Multi version by inheriting it without any
 * overrides.
 */
using RALDALIN.Client.Business.Sync.ERP.Interface;
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using RALDALIN.Client.Business.Sync.ERP.Version.S3.V65Multi;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.S3.V71Multi
{
    public class Order : V65Multi.Order
    {
    }
}
