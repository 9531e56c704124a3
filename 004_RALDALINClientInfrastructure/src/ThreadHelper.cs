/*
 * Static helpers for moving work onto or off the WinForms UI thread. The InvokeControl overloads
 * hand a delegate to a control's thread. The thread-pool and BackgroundWorker wrappers start or
 * signal background work, and the StartNew overloads launch tasks. The InvokeControl and StartNew
 * overloads catch exceptions from the delegate and write them through LogHelper's logger, so the
 * failure does not reach the caller or the task. No fields are kept; each member works only on its
 * arguments, the calling thread or the shared thread pool.
 */
using System;
using RALDALIN.Client.Infrastructure;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading.Tasks;
using RALDALIN.Client.Infrastructure.Extension;

namespace RALDALIN.Client.Infrastructure
{
    /// <summary>
    /// 线程操作工具类
    /// </summary>
    public class ThreadHelper
    {
        /// <summary>
        /// 主线程更新ui组件数据
        /// </summary>
        /// <param name="control"></param>
        /// <param name="invokeHandler"></param>
        public static void InvokeControl(Control controlID, InvokeControlHandler invokeHandler)
        {
            // Control.Invoke blocks until the UI thread has run the handler and rethrows its
            // exception here. DynamicInvoke wraps a thrown exception in TargetInvocationException.
            // Either way the catch below logs it and the caller returns normally with no sign of
            // the failure.
            try
            {
                // Off the UI thread the handler is marshalled to it; on the UI thread it runs
                // directly.
                if (controlID.InvokeRequired)
                {
                    controlID.Invoke(invokeHandler);
                }
                else
                {
                    invokeHandler.DynamicInvoke();
                }
            }
            catch (Exception ex)
            {
                // A new logger is taken for each failure, and its Caption is set before
                // WriteTraceLog writes the exception.
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "在新线程中访问winform控件失败";
                logger.WriteTraceLog(ex);
            }
        }

        /// <summary>
        /// 主线程更新ui组件数据
        /// </summary>
        /// <param name="control"></param>
        /// <param name="invokeHandler"></param>
        public static void InvokeControl(Control controlID, InvokeControlHasParamHandler invokeHandler, object parameter)
        {
            try
            {
                if (controlID.InvokeRequired)
                {
                    // The parameter's static type is object, so it is passed as one argument even
                    // when it is null. Use the object[] overload to pass several arguments.
                    controlID.Invoke(invokeHandler, parameter);
                }
                else
                {
                    invokeHandler.DynamicInvoke(parameter);
                }
            }
            catch (Exception ex)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "在新线程中访问winform控件失败";
                logger.WriteTraceLog(ex);
            }
        }

        /// <summary>
        /// 主线程更新ui组件数据
        /// </summary>
        /// <param name="control"></param>
        /// <param name="invokeHandler"></param>
        public static void InvokeControl(Control controlID, InvokeControlHasParamsHandler invokeHandler, object[] parameters)
        {
            try
            {
                // Same rule as the other overloads: the handler runs directly when already on the UI thread.
                if (controlID.InvokeRequired)
                {
                    // The array is spread into the handler's arguments, so its length and element
                    // types must match the handler's signature; a mismatch throws and is logged
                    // below.
                    controlID.Invoke(invokeHandler, parameters);
                }
                else
                {
                    invokeHandler.DynamicInvoke(parameters);
                }
            }
            catch (Exception ex)
            {
                ILog logger = LogHelper.GetLogger();
                logger.Caption = "在新线程中访问winform控件失败";
                logger.WriteTraceLog(ex);
            }
        }

        #region ---线程池操作---

        /// <summary>
        /// 返回线程池中活动线程数量
        /// </summary>
        public static int ActiveThreadNumByThreadPool
        {
            get
            {
                int workThreads;
                int maxWorkThreads;
                int freeThreads;
                ThreadPool.GetMaxThreads(out workThreads, out maxWorkThreads);
                ThreadPool.GetAvailableThreads(out freeThreads, out maxWorkThreads);//线程池中处于空闲状态数量
                // Maximum minus available worker threads gives the number in use. For example, a
                // maximum of 20 and 13 available gives 7. The completion-port counts written into
                // maxWorkThreads are not used.
                return workThreads - freeThreads;
            }
        }

        /// <summary>
        /// 线程池中没有出于活动状态的线程，则返回该池可同时激活数量的线程总数，池中已活动的线程数量
        /// </summary>
        public static int AvailableThreadNumByThreadPool
        {
            get
            {
                int workThreads;
                int maxWorkThreads;
                // Only the worker-thread count is returned; the completion-port count is ignored.
                ThreadPool.GetAvailableThreads(out workThreads, out maxWorkThreads);
                return workThreads;
            }
        }

        /// <summary>
        /// 返回线程池中没有出于活动状态的线程数，则返回该池可同时激活数量的线程总数
        /// </summary>
        public static int MaxThreadNumByThreadPool
        {
            get
            {
                int workThreads;
                int maxWorkThreads;
                // This is the pool's worker-thread ceiling, not the number of threads that exist
                // right now.
                ThreadPool.GetMaxThreads(out workThreads, out maxWorkThreads);
                return workThreads;
            }
        }

        /// <summary>
        /// 添加一个操作到线程池
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static bool ExecThreadPool(WaitCallback callback)
        {
            // Returns what QueueUserWorkItem returns; the callback later runs on a pool thread
            // with a null state argument.
            return ThreadPool.QueueUserWorkItem(callback);
        }

        /// <summary>
        /// 添加一个操作到线程池
        /// </summary>
        /// <param name="callback"></param>
        /// <returns></returns>
        public static bool ExecThreadPool(WaitCallback callback, object data)
        {
            // data is passed unchanged to the callback as its single argument.
            return ThreadPool.QueueUserWorkItem(callback, data);
        }

        #endregion

        #region ---worker线程操作---

        /// <summary>
        /// Name of whichever thread reads the property; null for a thread that was never given a
        /// name.
        /// </summary>
        public static string ThreadName
        {
            get
            {
                return Thread.CurrentThread.Name;
            }
        }

        /// <summary>
        /// Managed ID of the calling thread, not the operating system's native thread ID.
        /// </summary>
        public static int ThreadID
        {
            get
            {
                return Thread.CurrentThread.ManagedThreadId;
            }
        }

        /// <summary>
        /// 暂停线程
        /// </summary>
        /// <param name="timeout"></param>
        public static void Sleep(int timeout)
        {
            // Blocks the calling thread for timeout milliseconds; called on the UI thread it
            // freezes the window for that long.
            Thread.Sleep(timeout);
        }

        /// <summary>
        /// 执行后台线程
        /// </summary>
        /// <param name="worker"></param>
        public static void RunBgWorker(BackgroundWorker bgWorker)
        {
            // RunWorkerAsync throws on a busy worker, so a worker that is already running is left
            // alone and the call does nothing. The caller gets no sign that the start was skipped.
            if (!bgWorker.IsBusy)
            {
                bgWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// 执行后台线程
        /// </summary>
        /// <param name="worker"></param>
        public static void RunBgWorker(BackgroundWorker bgWorker, object data)
        {
            if (!bgWorker.IsBusy)
            {
                // data reaches the DoWork handler as DoWorkEventArgs.Argument.
                bgWorker.RunWorkerAsync(data);
            }
        }
        /// <summary>
        /// 取消线程执行
        /// </summary>
        /// <param name="bgWorker"></param>
        public static void CancelBgWorker(BackgroundWorker bgWorker)
        {
            // CancelAsync throws unless cancellation support is on, so the flag is switched on
            // first. Cancelling only sets CancellationPending, and DoWork must check it in order
            // to stop.
            if (!bgWorker.WorkerSupportsCancellation)
            {
                bgWorker.WorkerSupportsCancellation = true;
            }
            bgWorker.CancelAsync();
        }

        /// <summary>
        /// 等待执行进度
        /// </summary>
        /// <param name="bgWorker"></param>
        /// <param name="progress"></param>
        public static void ReportBgWorker(BackgroundWorker bgWorker, int progress)
        {
            // ReportProgress throws unless progress reporting is on, so the flag is enabled first.
            // The value then reaches the ProgressChanged handler.
            if (!bgWorker.WorkerReportsProgress)
            {
                bgWorker.WorkerReportsProgress = true;
            }
            bgWorker.ReportProgress(progress);
        }

        /// <summary>
        /// 等待执行进度
        /// </summary>
        /// <param name="bgWorker"></param>
        /// <param name="progress"></param>
        /// <param name="state"></param>
        public static void ReportBgWorker(BackgroundWorker bgWorker, int progress, object state)
        {
            if (!bgWorker.WorkerReportsProgress)
            {
                bgWorker.WorkerReportsProgress = true;
            }
            // state reaches ProgressChanged as ProgressChangedEventArgs.UserState.
            bgWorker.ReportProgress(progress, state);
        }

        #endregion

        #region ---Task多线程操作---

        /// <summary>
        /// 执行异步任务
        /// </summary>
        /// <param name="action"></param>
        /// <returns></returns>
        public static Task StartNew(Action action)
        {
            // The action runs inside a try, so its exception is logged instead of faulting the
            // returned task. Waiting on or awaiting the task does not surface the action's error.
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    action();//执行任务
                }
                catch (Exception ex)
                {
                    ILog logger = LogHelper.GetLogger();
                    logger.Caption = "=多线程错误=";
                    logger.Content.AppendNewLine("错误信息：" + ex.Message);
                    logger.Content.AppendNewLine("堆栈跟踪：" + ex.StackTrace);
                    logger.WriteLog(LogType.Error);
                }
            });
        }

        /// <summary>
        /// 执行异步任务
        /// </summary>
        /// <param name="action"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static Task StartNew(Action<object> action, object state)
        {
            // state is passed through StartNew so the lambda receives it as o. On failure, o is
            // also serialized with GetJsonByObj into the log entry.
            return Task.Factory.StartNew(o =>
            {
                try
                {
                    action(o);//执行任务
                }
                catch (Exception ex)
                {
                    ILog logger = LogHelper.GetLogger();
                    logger.Caption = "=多线程错误=";
                    logger.Content.AppendNewLine("错误信息：" + ex.Message);
                    logger.Content.AppendNewLine("参数：" + o.GetJsonByObj());
                    logger.Content.AppendNewLine("堆栈跟踪：" + ex.StackTrace);
                    logger.WriteLog(LogType.Error);
                }
            }, state);
        }

        /// <summary>
        /// 执行异步任务
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="function"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        public static Task<TResult> StartNew<TResult>(Func<TResult> function, CancellationToken token)
        {
            // Only the task machinery watches the token. If it is cancelled before the task
            // starts, the task ends as cancelled and function never runs; function itself is never
            // given the token.
            return Task.Factory.StartNew<TResult>(() =>
            {
                try
                {
                    return function();//执行任务
                }
                catch (Exception ex)
                {
                    ILog logger = LogHelper.GetLogger();
                    logger.Caption = "=多线程错误=";
                    logger.Content.AppendNewLine("错误信息：" + ex.Message);
                    logger.Content.AppendNewLine("堆栈跟踪：" + ex.StackTrace);
                    logger.WriteLog(LogType.Error);
                    // A failure yields default(TResult), for example null for a reference type or
                    // 0 for int. Callers cannot tell this apart from a real result with that
                    // value.
                    return default(TResult);
                }
            }, token);
        }

        /// <summary>
        /// 执行异步任务
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="function"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public static Task<TResult> StartNew<TResult>(Func<object, TResult> function, object state)
        {
            // Works like the token overload, but function receives state and there is no
            // cancellation.
            return Task.Factory.StartNew<TResult>(o =>
            {
                try
                {
                    return function(o);//执行任务
                }
                catch (Exception ex)
                {
                    ILog logger = LogHelper.GetLogger();
                    logger.Caption = "=多线程错误=";
                    logger.Content.AppendNewLine("错误信息：" + ex.Message);
                    logger.Content.AppendNewLine("参数：" + o.GetJsonByObj());
                    logger.Content.AppendNewLine("堆栈跟踪：" + ex.StackTrace);
                    logger.WriteLog(LogType.Error);
                    return default(TResult);
                }
            }, state);
        }

        #endregion

    }

}
