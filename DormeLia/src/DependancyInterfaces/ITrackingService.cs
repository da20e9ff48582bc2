/*
 * Contract to start tracking, start a beacon service with monitoring and ranging flags, refresh
 * location parameters, and move to back.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DormeLia.Common.Model;

namespace DormeLia.DependancyInterfaces
{
    public interface ITrackingService
    {
        Task Start(bool forceStart);
        bool StartiOS();
        Task StartBeaconServiceFromForms(bool Monitoring, bool Ranging);
        void RefreshLocationValues(List<LocationParameter> locationParameters);
        void MoveToBack();
    }
}
