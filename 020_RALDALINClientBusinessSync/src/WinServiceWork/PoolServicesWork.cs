/*
 * Collects timer-based jobs so they can all be started or stopped together, in the order they were
 * added.
 */
using System.Collections.Generic;

namespace RALDALIN.Client.Business.Sync.WinServiceWork
{
    public class PoolServicesWork<T> where T : IServiceWork
    {

        List<IServiceWork> _services;
        public PoolServicesWork()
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
                service.Start();
            }

        }
        public void End()
        {
            foreach (IServiceWork service in _services)
            {
                service.Stop();
            }
        }
    }
}
