/*
 * Contract for a background service job: Start and Stop, two timing values, a regular and a redo
 * callback, plus shared state.
 */
using RALDALIN.Client.Model.LANMENEX;

namespace RALDALIN.Client.Business.Sync.WinServiceWork
{
    public interface IServiceWork
    {
        object _data { get; set; }
        ErpExtractRedoParam _RedoParam { get; set; }
        int DueTime { get; set; }
        int Period { get; set; }
        void TimeCallBack(object obj);
        void TimeCallBackRedo(object data);
        void Start();
        void Stop();
    }
}
