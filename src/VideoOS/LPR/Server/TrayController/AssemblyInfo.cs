namespace VideoOS.LPR.Server.TrayController
{
	using System;

	abstract class AssemblyInfo
	{
		///<summary>Assembly major</summary>
		internal const string Major="1";
		///<summary>Assembly minor</summary>
		internal const string Minor="0";
		///<summary>Assembly build</summary>
		internal const string Build="132";
		///<summary>Assembly revision</summary>
		internal const string Revision="3";
		///<summary>Assembly build date</summary>
		internal const string BuildDate="24-09-2014 14:33:05";

		///<summary>Assembly version</summary>
		internal const string Version=
			Major+"."+Minor+"."+Build+"."+Revision;

		///<summary>Assembly file version</summary>
		internal const string FileVersion=
			Major+"."+Minor+"."+Build+"."+Revision;
			
		///<summary>Assembly display version</summary>
		internal static string DisplayVersion
		{
			get
			{
				string displayVersion=Major+"."+Minor;
				int rev;
				if(int.TryParse(Revision,out rev) && rev>0 && rev<=26)
				{
					displayVersion+=(char)('a'+rev-1);
				}
				return displayVersion;
			}
		}

		///<summary>Assembly version required in project settings</summary>
		internal const string AssemblyVersion="1.0.0.0";

		///<summary>Assembly company</summary>
		internal const string CompanyName="";

		///<summary>Assembly copyright</summary>
		internal const string Copyright="Copyright © Northwind Labs. All rights reserved";

		///<summary>Assembly trademark</summary>
		internal const string Trademark="";

		///<summary>Assembly product</summary>
		internal const string ProductName="VideoOS";

		///<summary>Assembly description</summary>
		internal const string Description="License plate recognition manager";
		
		///<summary>Assembly comments (build configuration)</summary>
		internal const string Comments="";

		///<summary>Assembly configuration (build configuration)</summary>
		internal const string Configuration="Release";

		///<summary>Assembly full description</summary>
		internal const string FullDescription=
			Description;
	}
}
