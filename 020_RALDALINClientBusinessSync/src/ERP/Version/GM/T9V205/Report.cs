/*
 * Inherits Base.Report directly and adds nothing for this version.
 */
using System;

namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V205
{
    public class Report : Base.Report
    {
    }
}
