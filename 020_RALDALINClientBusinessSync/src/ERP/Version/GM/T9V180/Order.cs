/*
 * Inherits Base.Order unchanged; this version adds no order behavior.
 */
using RALDALIN.Client.Infrastructure.DataBase;
using RALDALIN.Client.Model.QueryParam;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V180
{
    public class Order : Base.Order
    {
    }
}
