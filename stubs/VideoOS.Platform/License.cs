// Stand-in for the surveillance SDK's licence manager. It always answers "no licence" (null): the
// licence check of the LPR cameras stays in force.
using System;
using System.Collections.Generic;

namespace VideoOS.Platform.License
{
	public class LicenseItem
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool ItemTrial { get; set; }
		public DateTime ItemTrialEnd { get; set; }
	}

	public class LicenseInformation
	{
		public List<LicenseItem> ItemIdentifications { get; } = new List<LicenseItem>();
	}

	public class ReservedLicenseManager
	{
		public LicenseInformation GetLicenseInformation(Guid pluginId, string licenseType) => null;
	}

	public class LicenseManager
	{
		public ReservedLicenseManager ReservedLicenseManager { get; } = new ReservedLicenseManager();
	}
}
