// Stand-in for the updater library's telemetry interface (no registry serves it).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GarrolorUpdater.Models.Interfaces
{
    /// <summary>
    /// Telemetry of the program's operations; packages add their details.
    /// </summary>
    public interface ITelemetryClient
    {
        void TrackEvent(string i_Name, IDictionary<string, string> i_Properties = null, IDictionary<string, double> i_Measurements = null);
        void TrackEvent(string i_Name, AppPackage i_Package, IDictionary<string, string> i_Properties = null, IDictionary<string, double> i_Measurements = null);
        void TrackRequest(string i_Name, DateTimeOffset i_StartTime, TimeSpan i_Duration);
        void TrackRequest(string i_Name, AppPackage i_Package, DateTimeOffset? i_StartTime = null, TimeSpan? i_Duration = null);
        void StartOperation(bool i_Force = false);
        void EndOperation();
        Task DependencyOperationAsync(Func<Task> i_Action, string i_Message);
        Task DependencyOperationAsync(Func<Task> i_Action, string i_Name, string i_Message, AppPackage i_Package);
    }
}
