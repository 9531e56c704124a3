/*
 * Empty configuration subclass that takes all its behaviour from the shared base Config.
 */
using RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base;
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.GARVENEX
{
    public class Config : global::RALDALIN.Client.Business.Sync.ERP.Version.YSRJ.Base.Config
    {
    }
}
