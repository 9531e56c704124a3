namespace RALDALIN.Client.Model.ExportResult
{
    /// <summary>
    /// 导出状态
    /// </summary>
  public   enum ExportStateType
    {
      /// <summary>
      /// 未开始
      /// </summary>
      Stop=0,
      /// <summary>
      /// 正在导出
      /// </summary>
      Running=1,
      /// <summary>
      /// 导出成功
      /// </summary>
      Success=2,
      /// <summary>
      /// 导出失败
      /// </summary>
      Failed=3
    }
}
