/*
 * Runs each added job a single time on the thread pool instead of on a timer. Begin queues the
 * normal callback and BeginRedo queues the redo callback, each receiving the job's _data.
 */
using System.Collections.Generic;
using System.Threading;

namespace RALDALIN.Client.Business.Sync.WinServiceWork
{
    public class ThreadServicesWork<T> where T : IServiceWork
    {              

        List<IServiceWork> _services;
        public ThreadServicesWork()
        {
            _services = new List<IServiceWork>();

        }

        public void Add(IServiceWork services)
        {
            _services.Add(services);
        }


        public void Begin()
        {
            foreach (IServiceWork service in _services)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(service.TimeCallBack), service._data);

            }
        }

        public void BeginRedo()
        {
            foreach (IServiceWork service in _services)
            {
                // The base TimeCallBackRedo throws NotImplementedException, so only jobs that
                // override it can be redone.
                ThreadPool.QueueUserWorkItem(new WaitCallback(service.TimeCallBackRedo), service._data);
            }
        }


        public void End()
        {


        }
    }
}
