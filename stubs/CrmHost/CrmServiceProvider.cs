// Stand-in for the Dynamics CRM host's service provider: hands the plug-in its context, an
// organization service factory and a tracing service that writes to standard error.
using Microsoft.Xrm.Sdk;

namespace CrmHost;

public class CrmServiceProvider(IPluginExecutionContext context, IOrganizationService service)
    : IServiceProvider, IOrganizationServiceFactory, ITracingService
{
    public object GetService(Type serviceType) =>
        serviceType == typeof(IPluginExecutionContext) ? context
        : serviceType == typeof(IOrganizationServiceFactory) || serviceType == typeof(ITracingService) ? this
        : null;

    public IOrganizationService CreateOrganizationService(Guid? userId) => service;

    public void Trace(string format, params object[] args) => Console.Error.WriteLine(format, args);
}
