// Stand-in for the context that the Dynamics CRM host hands a plug-in: plain properties.
using Microsoft.Xrm.Sdk;

namespace CrmHost;

/// <summary>
/// Nothing here is filled in by a host, so MessageName stays null and Stage stays 0 unless the
/// caller sets them, whereas a context from CRM always carries the step's message and stage.
/// </summary>
public class PluginExecutionContext : IPluginExecutionContext
{
    public int Stage { get; set; }
    public IPluginExecutionContext ParentContext { get; set; }
    public int Mode { get; set; }
    public int IsolationMode { get; set; }
    public int Depth { get; set; }
    public string MessageName { get; set; }
    public string PrimaryEntityName { get; set; }
    public Guid? RequestId { get; set; }
    public string SecondaryEntityName { get; set; }
    public ParameterCollection InputParameters { get; set; } = new();
    public ParameterCollection OutputParameters { get; set; } = new();
    public ParameterCollection SharedVariables { get; set; } = new();
    public Guid UserId { get; set; }
    public Guid InitiatingUserId { get; set; }
    public Guid BusinessUnitId { get; set; }
    public Guid OrganizationId { get; set; }
    public string OrganizationName { get; set; }
    public Guid PrimaryEntityId { get; set; }
    public EntityImageCollection PreEntityImages { get; set; } = new();
    public EntityImageCollection PostEntityImages { get; set; } = new();
    public EntityReference OwningExtension { get; set; }
    public Guid CorrelationId { get; set; }
    public bool IsExecutingOffline { get; set; }
    public bool IsOfflinePlayback { get; set; }
    public bool IsInTransaction { get; set; }
    public Guid OperationId { get; set; }
    public DateTime OperationCreatedOn { get; set; }
}
