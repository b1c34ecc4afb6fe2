// Stand-in for the licence web service: starts LicenseServiceApp at the base URL of the first
// argument, https://localhost:8443 by default. It always refuses.
LicenseService.LicenseServiceApp.Build(args.Length > 0 ? args[0] : "https://localhost:8443").Run();
