using System;
using System.Linq;
using System.ServiceModel;
using System.Xml.Linq;
using VideoOS.LPR.Common;
using VideoOS.LPR.Common.WCF.DataContracts;
using VideoOS.LPR.Common.WCF.Server;
using Xunit;

namespace LPR.Tests
{
	public class ServerTests : ServiceTests
	{
		public ServerTests(ServerFixture fixture) : base(fixture)
		{
		}

		/// <summary>
		/// A new client and a new status request on each call, so that WaitFor sees fresh values.
		/// </summary>
		static GetStatusResp Status(Guid managementServerId) =>
			ServerFixture.Client().GetStatus("", new GetStatusParams { ManagementServerId = managementServerId });

		[Fact]
		public void StartConnectsRegistersAndOpensTheApiAndStopClosesIt()
		{
			_service = _fixture.Start();

			Assert.True(_service.IsRunning);
			// The recorded call must carry the LPR server kind and the LPRServerId that Start
			// wrote to the registry.
			Assert.True(_fixture.Called("RegisterService(type=" + Constants.LPRServerKind + ", instance=" + ServerFixture.LPRServerId));
			Assert.Equal("1.0.428.1", ServerFixture.Client().GetVersion("", new GetVersionParams { ManagementServerId = ServerFixture.SiteId }).Version);

			_service.StopService();
			Assert.False(_service.IsRunning);
			// Once stopped, the API endpoint is closed; ThrowsAny also accepts subclasses of
			// CommunicationException.
			Assert.ThrowsAny<CommunicationException>(() => ServerFixture.Client().GetVersion("", new GetVersionParams { ManagementServerId = ServerFixture.SiteId }));
		}

		[Fact]
		public void AFailedLoginIsLoggedAndRetried()
		{
			// The site's password no longer matches the one written to the registry, so the first
			// login is refused, yet the service still starts.
			_service = _fixture.Start(site => site.Element("user").SetAttributeValue("password", "changed"));

			Assert.True(_fixture.Logged("Invalid creadentials"));
			// Masking with ConnectionError tests that one flag and ignores any other errors.
			Assert.Equal(ServiceErrors.ConnectionError, Status(Constants.LPRTrayControllerId).Errors & ServiceErrors.ConnectionError);

			// With the password restored, a retry must log in and register again within the waits,
			// without a new start.
			_fixture.EditSite(site => site.Element("user").SetAttributeValue("password", "Example-Passw0rd"));
			Assert.True(ServerFixture.WaitFor(() => (Status(Constants.LPRTrayControllerId).Errors & ServiceErrors.ConnectionError) == 0, 15));
			Assert.True(ServerFixture.WaitFor(() => _fixture.Called("RegisterService("), 5));
		}

		[Fact]
		public void ALostTokenLogsOutAndLogsInAgain()
		{
			_service = _fixture.Start();

			// The password changes after a successful login, so the next token renewal, within
			// about a second, fails. The service logs the loss and sets ConnectionError, and
			// clears it again once the password is restored.
			_fixture.EditSite(site => site.Element("user").SetAttributeValue("password", "changed"));
			Assert.True(ServerFixture.WaitFor(() => _fixture.Logged("The connection to the surveillance system has been lost."), 5));
			Assert.True(ServerFixture.WaitFor(() => (Status(Constants.LPRTrayControllerId).Errors & ServiceErrors.ConnectionError) != 0, 5));

			_fixture.EditSite(site => site.Element("user").SetAttributeValue("password", "Example-Passw0rd"));
			Assert.True(ServerFixture.WaitFor(() => (Status(Constants.LPRTrayControllerId).Errors & ServiceErrors.ConnectionError) == 0, 15));
		}

		[Fact]
		public void SystemConfigurationHasChangedLogsInAgain()
		{
			_service = _fixture.Start();

			// Logged is checked without waiting, so the reconnect has finished and been logged by
			// the time this call returns.
			ServerFixture.Client().SystemConfigurationHasChanged("", new SystemConfigurationHasChangedParams { ManagementServerId = ServerFixture.SiteId });

			Assert.True(_fixture.Logged("Successfully reconnected to surveillance system."));
			Assert.Equal(ServiceErrors.None, Status(ServerFixture.SiteId).Errors);
		}

		[Fact]
		public void AFailedReconnectIsRetried()
		{
			// No token renewal in between: the retry must come from the failed reconnect itself.
			VideoOS.Platform.SDK.Environment.TokenRenewalInterval = TimeSpan.FromMinutes(10);
			// The interval is set back only after the start; the test relies on the login made
			// during the start keeping the 10-minute interval, while later tests get 1 s again.
			_service = _fixture.Start();
			VideoOS.Platform.SDK.Environment.TokenRenewalInterval = TimeSpan.FromSeconds(1);
			_fixture.EditSite(site => site.Element("user").SetAttributeValue("password", "changed"));

			// With the changed password the reconnect fails, and the failure is logged before the
			// call returns.
			ServerFixture.Client().SystemConfigurationHasChanged("", new SystemConfigurationHasChangedParams { ManagementServerId = ServerFixture.SiteId });
			Assert.True(_fixture.Logged("Failed to reconnect to the surveillance system."));

			// The connection must come back within 15 s, driven only by the retry of the failed
			// reconnect.
			_fixture.EditSite(site => site.Element("user").SetAttributeValue("password", "Example-Passw0rd"));
			Assert.True(ServerFixture.WaitFor(() => (Status(Constants.LPRTrayControllerId).Errors & ServiceErrors.ConnectionError) == 0, 15));
		}

		[Fact]
		public void TheApiRefusesACallerOfAnotherSite()
		{
			_service = _fixture.Start();
			IServerCommand client = ServerFixture.Client();
			// A fresh id that no site has.
			var other = Guid.NewGuid();

			// Refusals take three forms: GetStatus answers with AccessDenied in its Errors,
			// GetDetectedLicensePlates answers null, and every other call throws a ServiceFault.
			Assert.Equal(ServiceErrors.AccessDenied, Status(other).Errors);
			Assert.Null(client.GetDetectedLicensePlates("", new GetDetectedLicensePlatesParams { ManagementServerId = other }));
			Assert.Throws<FaultException<VideoOS.LPR.Common.WCF.ServiceFault>>(() => client.GetVersion("", new GetVersionParams { ManagementServerId = other }));
			Assert.Throws<FaultException<VideoOS.LPR.Common.WCF.ServiceFault>>(() => client.GetIntradaCountryModules("", new GetIntradaCountryModulesParams { ManagementServerId = other }));
			Assert.Throws<FaultException<VideoOS.LPR.Common.WCF.ServiceFault>>(() => client.SystemConfigurationHasChanged("", new SystemConfigurationHasChangedParams { ManagementServerId = other }));
			Assert.Throws<FaultException<VideoOS.LPR.Common.WCF.ServiceFault>>(() => client.TestPreviewStart("", new TestPreviewStartParams { ManagementServerId = other }));
			Assert.Throws<FaultException<VideoOS.LPR.Common.WCF.ServiceFault>>(() => client.TestPreviewStop("", new TestPreviewStopParams { ManagementServerId = other }));
			Assert.Throws<FaultException<VideoOS.LPR.Common.WCF.ServiceFault>>(() => client.TestPreviewGetStatus("", new TestPreviewGetStatusParams { ManagementServerId = other }));
			Assert.Throws<FaultException<VideoOS.LPR.Common.WCF.ServiceFault>>(() => client.TestPreviewGetDetectedLicensePlates("", new TestPreviewGetDetectedLicensePlatesParams { ManagementServerId = other }));
			// The site's own id still gets a list, empty but not null.
			Assert.Empty(client.GetDetectedLicensePlates("", new GetDetectedLicensePlatesParams { ManagementServerId = ServerFixture.SiteId }).DetectedLicensePlates);
		}

		[Fact]
		public void ConfiguredCamerasShowInTheStatusAndAnAddedOneAppears()
		{
			_service = _fixture.Start();

			var status = Status(ServerFixture.SiteId);
			// At start only the entrance camera is listed, and it reports
			// VideoSourceLicenseInvalid.
			Assert.Equal(new[] { "Entrance LPR" }, status.VideoSourceStatuses.Select(v => v.Name));
			Assert.Equal(VideoSourceError.VideoSourceLicenseInvalid, status.VideoSourceStatuses[0].Errors);

			// Setting the exit item's first Enabled property to true makes a second camera appear
			// in the status within 10 s.
			_fixture.EditSite(site => ServerFixture.Item(site, "Exit LPR").Elements("property").First(p => (string)p.Attribute("name") == "Enabled").SetAttributeValue("value", "true"));
			Assert.True(ServerFixture.WaitFor(() => Status(ServerFixture.SiteId).VideoSourceStatuses.Length == 2, 10));
		}

		[Fact]
		public void CameraStateChangesReachTheLogService()
		{
			_service = _fixture.Start();

			// Removes the first camera, and the configuration change makes the server read the
			// site again. The LPR camera then turns to CameraNotAvailable, and the change reaches
			// the log service as a WriteEntry call with severity Error.
			_fixture.EditSite(site => site.Descendants("camera").First().Remove());
			ServerFixture.Client().SystemConfigurationHasChanged("", new SystemConfigurationHasChangedParams { ManagementServerId = ServerFixture.SiteId });

			Assert.True(ServerFixture.WaitFor(() => _fixture.Called("WriteEntry(source=LPR Server, severity=Error, message=LPR camera state changed to error: Entrance LPR)"), 5));
			Assert.Equal(VideoSourceError.CameraNotAvailable, Status(ServerFixture.SiteId).VideoSourceStatuses[0].Errors);
		}

	}
}
