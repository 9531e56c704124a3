using System.Collections.Generic;

namespace RALDALIN.Client.Infrastructure.Config
{
    /// <summary>
    /// 邮件接收人集合（emails/email 节点）
    /// </summary>
    public class EmailConfigCollection : List<EmailConfig>
    {
    }
}
