/*
 * Builds run files from sample.json and runs them through RunFile, then checks the plug-in's
 * CheckSharepointLicenseResponse, or its absence, after the Target, a record or the reachable
 * service is taken away.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using CrmHost;
using Microsoft.Xrm.Sdk.Query;
using Xunit;

// The plug-in run as CRM runs it, through the CRM host stand-in, against the licence-service
// stand-in.
[Collection("licence service")]
public class LicenceCheckTests
{
    static JsonObject Sample()
    {
        var run = JsonNode.Parse(File.ReadAllText("sample.json")).AsObject();
        run["unsecureConfig"] = LicenseServiceFixture.Address;
        return run;
    }

    /// <summary>
    /// Single throws unless exactly one record in the run has that logical name.
    /// </summary>
    static JsonObject Attributes(JsonObject run, string logicalName) =>
        run["records"].AsArray().Single(r => (string)r["logicalName"] == logicalName)["attributes"].AsObject();

    static string Run(JsonObject run, InMemoryOrganizationService service = null) =>
        RunFile.Parse(run.ToJsonString()).Run(service ?? new InMemoryOrganizationService());

    [Fact]
    public void The_sample_data_call_gets_the_refusal_and_the_data_row_stays()
    {
        var run = Sample();
        var row = Attributes(run, "new_briritiadata");
        var service = new InMemoryOrganizationService();

        // The expected reply has four False fields, the row's new_tempdata, two empty fields, the
        // refusal message and an empty last field.
        Assert.Equal($"False,False,False,False,{row["new_tempdata"]},,,License refused,", Run(run, service));

        // The row is looked up by the new_datatableid that the call record holds, and its three
        // columns must still equal the sample's after the refused call.
        var stored = service.Retrieve("new_briritiadata", new System.Guid((string)Attributes(run, "new_briritiadatacall")["new_datatableid"]), new ColumnSet(true));
        foreach (var column in new[] { "new_value", "new_product", "new_tempdata" })
        {
            Assert.Equal((string)row[column], stored[column]);
        }
    }

    [Theory]
    [InlineData("no Target", null)]
    [InlineData("new_briritiadatacall", null)]
    [InlineData("new_briritiadata", null)]
    [InlineData("usersettings", "^False,,,,,,,Index was out of range[^,]*,$")]
    [InlineData("licence service unreachable", "^False,,,,,,,[^,]+,SHAREPOINT-PORTAL$")]
    public void What_is_missing_decides_the_output(string missing, string pattern)
    {
        var run = Sample();
        if (missing == "no Target")
        {
            run.Remove("target");
        }
        else if (missing == "licence service unreachable")
        {
            // Port 1 on localhost is used so that the call fails to connect.
            run["unsecureConfig"] = "https://localhost:1/DCRMPluginLicenseAddOn.svc";
        }
        else
        {
            var records = run["records"].AsArray();
            records.Remove(records.Single(r => (string)r["logicalName"] == missing));
        }

        var output = Run(run);

        if (pattern == null)
        {
            // A null pattern means the plug-in must set no output parameter at all.
            Assert.Null(output);
        }
        else
        {
            Assert.Matches(pattern, output);
        }
    }
}
