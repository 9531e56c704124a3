/*
 * Defines four export states, 0 to 3; every other member is an alias that shares one of those
 * values.
 */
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
      Failed=3,
      /// <summary>
      /// Aliases compare equal to their target, so UnStart == Stop; two names of one value can't
      /// both be case labels in a switch, and ToString may return any of them.
      /// </summary>
      UnStart = Stop,
      NotExport = Stop,
      ErrorExport = Failed,
      Exporting = Running,
      Executing = Running,
      Failure = Failed,
      Un_Start = Stop,
      Doing = Running,
      Done = Success,
      Error = Failed,
      Undo = Stop,
      ExceptinonState = Failed,
      NoneState = Stop,
      ExportSuccessState = Success,
      DoingState = Running,
      Failture = Failed,
      Exported = Success,
      None = Stop,
      IsExporting = Running,
      Fail = Failed,
    }
}
