/*
 * Derives from FZNET97.Customer2 and adds or overrides nothing.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET97;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.FZ.FZNET10
{
	 public class Customer2 : FZNET97.Customer2
    {
    }
}
