// Stand-in for the Dynamics CRM host: runs CheckSharepointLicense on a run file and prints
// CheckSharepointLicenseResponse.
using CrmHost;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: dotnet run --project stubs/CrmHost -- <run file>");
    return 2;
}
var response = RunFile.Parse(File.ReadAllText(args[0])).Run(new InMemoryOrganizationService());
Console.WriteLine(response ?? "The plug-in set no output parameter CheckSharepointLicenseResponse.");
return 0;
