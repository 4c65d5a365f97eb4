/*
 * Keeps a process-wide list of registered web service types and builds web service URLs from the
 * configured host base address. Online simulations combine the base address with the endpoint name
 * only. Offline simulations also insert a segment derived from the simulation id.
 */
using FendaVia.Influx.ApplicationConfiguration;
using FendaVia.Influx.Execution;
using FendaVia.Influx.OfflineSimulation;
using System;
using System.Collections.Generic;

namespace FendaVia.Influx
{
  public sealed class WebServiceRegistration
  {
    public WebServiceRegistration(Type type)
    {
      ClrType = type;
    }

    public Type ClrType { get; private set; }
  }

  public sealed class WebServicesRegistrationConfiguration()
  {
    /// <summary>
    /// The list is static while RegisterWebService is an instance method, so every instance adds to
    /// the same shared list.
    /// </summary>
    static readonly List<WebServiceRegistration> webServices = new List<WebServiceRegistration>();

    public static WebServiceRegistration[] WebServices
    {
      // Returns a new array on each call, so callers can't change the list through it.
      get { return webServices.ToArray(); }
    }

    public void RegisterWebService(WebServiceRegistration service)
    {
      webServices.Add(service);
    }
  }

  public static class WebServicesUriBuilder
  {
    #region IInfluxConfiguration

    public static string GetWebServiceUrl(InfluxApplicationConfiguration configuration, int? offlineSimulationId, string endpointName)
    {
      var simulationPart = offlineSimulationId.HasValue ? OfflineSimulationHelper.GetSimulationEndpointName(offlineSimulationId.Value) : string.Empty; // string.Empty for online simulation.

      return PathHelper.CombineUrl(configuration.WebHost.BaseAddress.ToString(), simulationPart, endpointName);
    }

    public static string GetWebServiceUrl(InfluxApplicationConfiguration configuration, InfluxExecutionSimulation simulation, string endpointName)
    {
      int? simulationId = null;

      // Only offline simulations pass their id; online ones pass null, which leaves out the
      // simulation segment.
      if (!simulation.IsOnline)
      {
        simulationId = simulation.Id;
      }

      return GetWebServiceUrl(configuration, simulationId, endpointName);
    }
    #endregion IInfluxConfiguration
  }
}
