using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using GarrolorUpdater.Models;
using GarrolorUpdater.Models.Interfaces;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.Practices.ObjectBuilder2;
using NLog;
using Settings = Cannoli.UniversalSettings.Settings;
using Assembly = System.Reflection.Assembly;
using System.Reflection;

namespace Updater.WPF.Utilities {
  /// <summary>
  /// Static access point that lazily builds one shared telemetry client for the whole process.
  /// </summary>
  public static class AnalyticsService {
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    private static readonly object LockObject = new object();
    private static ITelemetryClient _client;

    public static ITelemetryClient Client {
      get {
        // The lock makes concurrent first reads add the initializer only once and create only one
        // client; without it, duplicate initializers could stamp items twice.
        lock (LockObject) {
          if (_client == null) {
            // Registered on the active configuration, which a TelemetryClient built with its
            // default constructor uses, so every item this client sends gets the machine context.
            TelemetryConfiguration.Active.TelemetryInitializers.Add(new AnalyticsTelemetryInitializer());
            _client = new AnalyticTelemetryClient();
          }
        }

        return _client;
      }
    }

    /// <summary>
    /// Builds the client afresh, so that it reports under the key stored in the settings now.
    /// </summary>
    public static void Initialize() {
      lock (LockObject) {
        _client = new AnalyticTelemetryClient();
      }
    }
  }

  /// <summary>
  /// Wraps TelemetryClient. Each package-related item is also copied to the package's own analytics
  /// key when the package declares one.
  /// </summary>
  public class AnalyticTelemetryClient : ITelemetryClient {
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    private readonly TelemetryClient _client;
    private readonly string _instrumentationKey;
    /// <summary>
    /// Parent id shared by correlated items. StartOperation sets it and EndOperation clears it;
    /// while it is null, each item gets a fresh random parent that links to nothing else.
    /// </summary>
    private string _longOperationId;

    /// <summary>
    /// Only the encrypted form is stored, so the key is decrypted again on every read.
    /// </summary>
    private string InstrumentationKey => CodedHelper.Decrypt(_instrumentationKey);

    public AnalyticTelemetryClient() {
      // An "AIKey" setting replaces the built-in encrypted default.
      _instrumentationKey = Settings.Get<string>("AIKey", "<ENCRYPTED_INSTRUMENTATION_KEY>");
      _client = new TelemetryClient {InstrumentationKey = InstrumentationKey};
      // Also set on the active configuration, so other clients created from it report to the same
      // resource.
      TelemetryConfiguration.Active.InstrumentationKey = InstrumentationKey;
    }

    /// <summary>
    /// Send an event to Application Insights
    /// </summary>
    /// <param name="i_Name">Name of the Eventt</param>
    /// <param name="i_ApplicationInsightsProperties">Extra Event properties</param>
    /// <param name="i_ApplicationInsightsMeasurements">Extra Event probermance measurements</param>
    public void TrackEvent(string i_Name, IDictionary<string, string> i_ApplicationInsightsProperties, IDictionary<string, double> i_ApplicationInsightsMeasurements) {
      Logger.Trace(i_Name);
      _client.TrackEvent(i_Name, i_ApplicationInsightsProperties, i_ApplicationInsightsMeasurements);
    }

    /// <summary>
    /// Send an event to Application Insights
    /// </summary>
    /// <param name="i_Name">Name of the Eventt</param>
    /// <param name="i_Package">Package that this event is related with</param>
    /// <param name="i_ApplicationInsightsProperties">Extra Event properties</param>
    /// <param name="i_ApplicationInsightsMeasurements">Extra Event probermance measurements</param>
    public void TrackEvent(string i_Name, AppPackage i_Package, IDictionary<string, string> i_ApplicationInsightsProperties = null, IDictionary<string, double> i_ApplicationInsightsMeasurements = null) {
      // A copy of the caller's dictionary is filled, so the caller's stays unchanged and can be
      // reused; the six keys below replace any equal key of the caller's.
      i_ApplicationInsightsProperties = i_ApplicationInsightsProperties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(i_ApplicationInsightsProperties);

      // Command combines name, display name and remote version: "Install", "Editor" and "2.1" give
      // "Install (Editor 2.1)". Without download info it becomes "Install (Editor )".
      var properties = new Dictionary<string, string> {
        {"Identity", i_Package.Identity},
        {"DisplayName", i_Package.DisplayName},
        {"CurrentVersion", i_Package.Version?.ToString()},
        {"NewVersion", i_Package.DownloadInfo?.RemoteVersion},
        {"Platform", i_Package.Platform},
        {"Command", i_Name + " (" + i_Package.DisplayName + " " + i_Package.DownloadInfo?.RemoteVersion + ")"}
      };

      properties.ForEach(i_X => i_ApplicationInsightsProperties[i_X.Key] = i_X.Value);

      Logger.Trace(i_Name);
      _client.TrackEvent(i_Name, i_ApplicationInsightsProperties, i_ApplicationInsightsMeasurements);
    }

    /// <summary>
    /// Send an request to Application Insights
    /// <para>requests represent invocations of your system. back-end telemetries are usually created by the web server within your application</para>
    /// <para>name of the incoming request. Aggregation for all incoming requests will be executed on the basis of this name.</para>
    /// <para>call StartOperation to start the request collection process and send the result to TrackRequest</para>
    /// </summary>
    /// <param name="i_Name">Name of the requests. </param>
    /// <param name="i_StartTime">when the request was initiated</param>
    /// <param name="i_Duration">duration of the request</param>
    public void TrackRequest(string i_Name, DateTimeOffset i_StartTime, TimeSpan i_Duration) {
      Logger.Trace(i_Name);
      // Always reported with code "OK" and as successful.
      _client.TrackRequest(i_Name, i_StartTime, i_Duration, "OK", true);
    }

    /// <summary>
    /// Send an request to Application Insights
    /// <para>requests represent invocations of your system. back-end telemetries are usually created by the web server within your application</para>
    /// <para>name of the incoming request. Aggregation for all incoming requests will be executed on the basis of this name.</para>
    /// <para>call StartOperation to start the request collection process and send the result to TrackRequest</para>
    /// </summary>
    /// <param name="i_Name">Name of the incoming request. Aggregation for all incoming requests will be executed on the basis of this name.</param>
    /// <param name="i_Package">Package that this request is related with</param>
    /// <param name="i_StartTime">when the request was initiated</param>
    /// <param name="i_Duration">duration of the request</param>
    public void TrackRequest(string i_Name, AppPackage i_Package, DateTimeOffset? i_StartTime, TimeSpan? i_Duration) {
      var properties = new Dictionary<string, string> {
        {"Identity", i_Package.Identity},
        {"DisplayName", i_Package.DisplayName},
        {"CurrentVersion", i_Package.Version?.ToString()},
        {"NewVersion", i_Package.DownloadInfo?.RemoteVersion},
        {"Platform", i_Package.Platform},
        {"Command", i_Name}
      };

      Logger.Trace(i_Name);

      // Name example: "Update" for "Editor" gives "Update - Editor". A missing start defaults to
      // now and a missing duration to one second.
      var request = new RequestTelemetry {
        Name = i_Name + " - " + i_Package.DisplayName,
        Timestamp = i_StartTime ?? DateTimeOffset.UtcNow,
        Duration = i_Duration ?? TimeSpan.FromSeconds(1),
        ResponseCode = "OK",
        Success = true,
      };

      request.Context.InstrumentationKey = InstrumentationKey;
      // A fresh id for every request. The parent is the open long operation, so items sent between
      // StartOperation and EndOperation group together.
      request.Context.Operation.Id = Guid.NewGuid().ToString();
      request.Context.Operation.ParentId = _longOperationId ?? Guid.NewGuid().ToString();
      properties.ForEach(i_X => request.Properties.Add(i_X));

      _client.TrackRequest(request);

      // The copy sent under the package's own key carries the same name and timing but none of the
      // package properties.
      var additionalAppInsightsKey = i_Package.TryGetProperty("ApplicationInsightsKey", string.Empty);

      if (additionalAppInsightsKey.IsNotNullOrEmpty()) {
        var packageRequest = new RequestTelemetry {
          Name = i_Name + " - " + i_Package.DisplayName,
          Timestamp = i_StartTime ?? DateTimeOffset.UtcNow,
          Duration = i_Duration ?? TimeSpan.FromSeconds(1),
          ResponseCode = "OK",
          Success = true,
        };

        packageRequest.Context.InstrumentationKey = additionalAppInsightsKey;
        packageRequest.Context.Operation.Id = Guid.NewGuid().ToString();
        packageRequest.Context.Operation.ParentId = _longOperationId ?? Guid.NewGuid().ToString();

        _client.TrackRequest(packageRequest);
      }
    }

    /// <summary>
    /// Send a timed request to Application Insights
    /// <para>The action is timed and always reported as a successful request.</para>
    /// <para>requests represent invocations of your system. back-end telemetries are usually created by the web server within your application</para>
    /// </summary>
    /// <param name="i_Action">call </param>
    /// <param name="i_Message">messege added to description in visualization tools for this request</param>
    /// <param name="i_OperationId">optional does nothing</param>
    /// <param name="i_ParentOperationId">optional does nothing</param>
    public void TrackRequestTime(Action i_Action, string i_Message, string i_OperationId, string i_ParentOperationId) {
      // Timing covers the action even when it throws. The request is sent in finally as
      // successful, and the exception still reaches the caller.
      var startTime = DateTime.Now;
      try {
        // Invoke the action to be timed.
        i_Action();
      } finally {
        //Ensure correct timing by pulling the endtime here within a finally clause.
        TimeSpan duration = DateTime.Now - startTime;
        //Log the action as completed (whether it was a success or failure).
        _client.TrackRequest(i_Message, startTime, duration, "OK", true);
      }
    }

    /// <summary>
    /// Starts a new operation if it was not started before or IForce is true
    /// used by all sender methods that need correlation to be persistant before the end of operations.
    /// </summary>
    /// <param name="i_Force">should force a new operation id even if there is an existing operation</param>
    public void StartOperation(bool i_Force) {
      // Without force, an open operation is kept, so nested StartOperation calls share one id.
      if (_longOperationId.IsNullOrEmpty() || i_Force) {
        _longOperationId = Guid.NewGuid().ToString();
      }
    }

    /// <summary>
    /// Ends operation by clearing the OperationID
    /// </summary>
    public void EndOperation() {
      _longOperationId = null;
    }

    /// <summary>
    /// Issue a dependency operation object to Application Insights and wrap a an Action to measure its performance
    /// <para>Dependencies represent interactions of the monitored component with external parts, for example is a call to Dependency said to return a HTTP</para>
    /// <para>response, database or a file system.</para>
    /// </summary>
    /// <param name="i_Action">call </param>
    /// <param name="i_Message">messege added to description in visualization tools for this request</param>
    /// <param name="i_OperationId">id for correlation of this operation</param>
    /// <param name="i_ParentOperationId">id of the parent operation</param>
    public void DependencyOperation(Action i_Action, string i_Message, string i_OperationId, string i_ParentOperationId) {
      // StopOperation in finally records the duration and sends the dependency even when the
      // action throws; the exception still propagates.
      IOperationHolder<DependencyTelemetry> longRunningDependency = _client.StartOperation<DependencyTelemetry>(i_Message, i_OperationId, i_ParentOperationId);
      try {
        i_Action();
      } finally {
        _client.StopOperation(longRunningDependency);
      }
    }

    /// <summary>
    /// Issue a dependency operation object to Application Insights and wrap a an Action to measure its performance
    /// <para>Dependencies represent interactions of the monitored component with external parts, for example is a call to Dependency said to return a HTTP</para>
    /// <para>response, database or a file system.</para>
    /// </summary>
    /// <param name="i_Action">call </param>
    /// <param name="i_Message">messege added to description in visualization tools for this request, and will alse be added as the type of this dependency event (type is to help identfy the event in visualization tools)</param>
    public async Task DependencyOperationAsync(Func<Task> i_Action, string i_Message) {
      // Requires an open operation and throws before the action runs. The message serves as both
      // name and type, and no package is attached.
      if (_longOperationId.IsNullOrEmpty()) {
        throw new Exception($"Called DependencyOperationAsync without calling StartOperation() first when attempting ({i_Message})");
      }
      await DependencyOperationAsync(i_Action, i_Message, i_Message, null);
    }

    /// <summary>
    /// Issue a dependency operation object to Application Insights and wrap a an Action to measure its performance
    /// <para>Dependencies represent interactions of the monitored component with external parts, for example is a call to Dependency said to return a HTTP</para>
    /// <para>response, database or a file system.</para>
    /// </summary>
    /// <param name="i_Action">call </param>
    /// <param name="i_Name">type of this dependency event (type is to help identfy the event in visualization tools)</param>
    /// <param name="i_Message">messege added to description in visualization tools for this request</param>
    /// <param name="i_Package">App package releated to event, for filtering and identfying correlating event in visualization tools and aggregation by package</param>
    public async Task DependencyOperationAsync(Func<Task> i_Action, string i_Name, string i_Message, AppPackage i_Package) {
      // With no package, no properties are added and no copy is sent to a package key.
      var packageProperties = new Dictionary<string, string>();

      if (i_Package != null) {
        packageProperties.Add("Identity", i_Package.Identity);
        packageProperties.Add("DisplayName", i_Package.DisplayName);
        packageProperties.Add("CurrentVersion", i_Package.Version?.ToString());
        packageProperties.Add("NewVersion", i_Package.DownloadInfo?.RemoteVersion);
        packageProperties.Add("Platform", i_Package.Platform);
        packageProperties.Add("Command", i_Name);
      }

      // Type holds the name for grouping in visualization tools; Name and Data both hold the
      // message.
      var dt = new DependencyTelemetry {
        Name = i_Message,
        Context = {
          InstrumentationKey = InstrumentationKey,
          Operation = {
            Id = Guid.NewGuid().ToString(),
            ParentId = _longOperationId ?? Guid.NewGuid().ToString()
          }
        },
        Type = i_Name,
        Data = i_Message
      };

      packageProperties.ForEach(x => dt.Context.Properties.Add(x));

      // Starting the operation begins timing on this telemetry item; StopOperation fills in its
      // duration and sends it.
      IOperationHolder<DependencyTelemetry> longRunningOpperation = _client.StartOperation(dt);
      try {
        await i_Action();
      } finally {
        _client.StopOperation(longRunningOpperation);
        // Runs after StopOperation, so the copied Timestamp and Duration are the measured values.
        // It is sent as a successful request even when the action threw.
        var additionalAppInsightsKey = i_Package?.TryGetProperty("ApplicationInsightsKey", string.Empty);

        if (additionalAppInsightsKey.IsNotNullOrEmpty()) {
          var packageRequest = new RequestTelemetry {
            Name = i_Name + " - " + i_Package.DisplayName,
            Timestamp = longRunningOpperation.Telemetry.Timestamp,
            Duration = longRunningOpperation.Telemetry.Duration,
            ResponseCode = "OK",
            Success = true,
          };

          packageRequest.Context.InstrumentationKey = additionalAppInsightsKey;
          packageRequest.Context.Operation.Id = Guid.NewGuid().ToString();
          packageRequest.Context.Operation.ParentId = _longOperationId ?? Guid.NewGuid().ToString();
          packageProperties.ForEach(i_X => packageRequest.Properties.Add(i_X));
          _client.TrackRequest(packageRequest);
        }
      }
    }

    public void Flush() {
      _client.Flush();
    }
  }

  /// <summary>
  /// Stamps every telemetry item with machine context captured once, when it is constructed.
  /// </summary>
  public class AnalyticsTelemetryInitializer : ITelemetryInitializer {
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    private readonly string _userId;
    private readonly string _version;
    private readonly string _language;
    private readonly string _os;
    private readonly string _sessionId;

    /// <summary>
    /// Each lookup has its own try, so a failure only leaves that value null and logs a warning.
    /// Version and language share one block, so a version failure also leaves language null.
    /// </summary>
    public AnalyticsTelemetryInitializer() {
      try {
        _userId = AnalyticsThumbPrint.Value();
      } catch (Exception e) {
        Logger.Warn(e);
      }
      try {
        _version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        _language = System.Threading.Thread.CurrentThread.CurrentCulture.DisplayName;
      } catch (Exception e) {
        Logger.Warn(e);
      }
      try {
        // Only the Caption of the first row returned is used.
        using (var searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
        using (var results = searcher.Get()) {
          foreach (var os in results) {
            using (os) {
              _os = os["Caption"].ToString();
              break;
            }
          }
        }
      } catch (Exception e) {
        Logger.Warn(e);
      }
      try {
        // Created once per initializer. Because the service registers the initializer only once,
        // all telemetry from one run shares this session id.
        _sessionId = Guid.NewGuid().ToString();
      } catch (Exception e) {
        Logger.Warn(e);
      }
    }

    public void Initialize(Microsoft.ApplicationInsights.Channel.ITelemetry i_Telemetry) {
      // Indexer assignment overwrites existing keys instead of throwing; values are null where
      // their lookup failed.
      i_Telemetry.Context.Properties["UpdaterVersion"] = _version;
      i_Telemetry.Context.Properties["UpdaterLanguage"] = _language;
      i_Telemetry.Context.Properties["OS"] = _os;
      i_Telemetry.Context.Properties["SessionId"] = _sessionId;

      i_Telemetry.Context.User.Id = _userId;
      i_Telemetry.Context.Session.Id = _sessionId;
      i_Telemetry.Context.Device.OperatingSystem = _os;
      i_Telemetry.Context.Component.Version = _version;
    }
  }
}
