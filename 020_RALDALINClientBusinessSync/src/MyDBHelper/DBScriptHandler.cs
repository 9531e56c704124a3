namespace RALDALIN.Client.Business.Sync.MyDBHelper
{
    /// <summary>
    /// 数据库创建的消息
    /// </summary>
    /// <param name="Message"></param>
    /// <param name="isSuccess"></param>
    public delegate void DBScriptHandler(string Message, bool isSuccess);
}
