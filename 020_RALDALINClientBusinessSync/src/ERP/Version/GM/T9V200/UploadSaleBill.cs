/*
 * Inherits Base.UploadSaleBill directly and adds nothing for this version.
 */
using System;
namespace RALDALIN.Client.Business.Sync.ERP.Version.GM.T9V200
{
    public class UploadSaleBill : Base.UploadSaleBill
    {
    }
}
