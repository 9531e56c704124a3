/*
 * The class below has no members and no behavior.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.RALDALINWindows.YT
{
    class Config
    {
    }
}
