namespace RALDALIN.Client.Business.Sync.ERP.Version.CM
{
    /// <summary>
    /// Status written with a payment import log entry: 1 imported, 2 failed, 3 the call threw.
    /// </summary>
    public enum LogEnumProcessStatus
    {
        订单导入成功 = 1,
        订单导入失败 = 2,
        调用接口失败 = 3
    }

    /// <summary>
    /// Status written with an import log entry: 1 success, 2 failure, 3 exception.
    /// </summary>
    public enum OrderLogTypeEnum
    {
        success = 1,
        fail = 2,
        exception = 3
    }

    /// <summary>
    /// Detail sign of a bill line: 1 a gift line, 0 a normal line.
    /// </summary>
    public enum GoodsType
    {
        normalType = 0,
        goodType = 1
    }
}
