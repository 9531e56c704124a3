/*
 * Declares NoticeSync, a class with no members.
 */
using System.Web;
using RALDALIN.Client.Infrastructure;
using RALDALIN.Client.Infrastructure.Extension;
using RALDALIN.SDK.HH;

namespace RALDALIN.Client.UI.notice
{
    public class NoticeSync
    {
    }
}
