/*
 * Reuses the FZNET10 Price behaviour unchanged under this version's namespace.
 */
namespace RALDALIN.Client.Business.Sync.ERP.Version.MY.V31
{
    using global::RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10;
    using System;

    public class Price : FZ.FZNET10.Price
    {
    }
}
