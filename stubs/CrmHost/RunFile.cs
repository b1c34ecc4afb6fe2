// Part of the Dynamics CRM host stand-in: a run file is the calling user, the Target, the plug-in
// step's unsecure configuration and the records that CRM would hold.
using System.Text.Json;
using LicensePortalSharpoint;
using Microsoft.Xrm.Sdk;

namespace CrmHost;

public record RunRecord(string LogicalName, Guid Id, Dictionary<string, JsonElement> Attributes);

public record RunFile(Guid UserId, RunRecord Target, string UnsecureConfig, List<RunRecord> Records)
{
    public static RunFile Parse(string json) =>
        JsonSerializer.Deserialize<RunFile>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

    // Creates the records in the organization service, runs the plug-in as CRM does on the
    // Target, and returns CheckSharepointLicenseResponse, or null when the plug-in set none.
    public string Run(IOrganizationService service)
    {
        foreach (var record in Records ?? new())
        {
            var entity = new Entity(record.LogicalName, record.Id);
            foreach (var attribute in record.Attributes ?? new())
            {
                // A JSON string stays text, a whole number becomes an int.
                entity[attribute.Key] = attribute.Value.ValueKind == JsonValueKind.Number
                    ? attribute.Value.GetInt32()
                    : attribute.Value.GetString();
            }
            service.Create(entity);
        }

        var context = new PluginExecutionContext { UserId = UserId, InitiatingUserId = UserId, Depth = 1 };
        if (Target != null)
        {
            context.InputParameters["Target"] = new EntityReference(Target.LogicalName, Target.Id);
            context.PrimaryEntityName = Target.LogicalName;
            context.PrimaryEntityId = Target.Id;
        }
        new CheckSharepointLicense(UnsecureConfig, null).Execute(new CrmServiceProvider(context, service));
        return context.OutputParameters.TryGetValue("CheckSharepointLicenseResponse", out var response) ? (string)response : null;
    }
}
