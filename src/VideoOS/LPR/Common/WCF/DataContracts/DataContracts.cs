/*
 * Defines the messages of the LPR server's API: one Params class and one Resp class for each
 * IServerCommand operation, plus the status and plate types the responses carry. Every Params
 * class derives from ParamsBase, so each request names a management server. All are data contracts
 * in the WebServiceSettings namespace, so their member names are part of the wire format that
 * server and clients must agree on.
 */
using System;
using System.Runtime.Serialization;
using VideoOS.Platform;

namespace VideoOS.LPR.Common.WCF.DataContracts
{
    /// <summary>
    /// The service's problems, as GetStatus reports them.
    /// </summary>
    [Flags]
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public enum ServiceErrors
    {
        /// <summary>
        /// Each value is one bit, so a status can hold several at once. For example, 9 means
        /// ConnectionError together with AccessDenied, and LPRServiceStatusHelper tests each bit on
        /// its own.
        /// </summary>
        [EnumMember] None = 0,
        [EnumMember] ConnectionError = 1,
        [EnumMember] ServiceNotRunning = 2,
        [EnumMember] PollingError = 4,
        [EnumMember] AccessDenied = 8
    }

    /// <summary>
    /// The state of one LPR camera, as clients see it.
    /// </summary>
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public enum VideoSourceError
    {
        /// <summary>
        /// This is not a flags enum: a camera has one state at a time. None is 0, the default of
        /// VideoSourceStatus.Errors. EnumMember values travel by name, so renaming a member breaks
        /// a peer that still uses the old name.
        /// </summary>
        [EnumMember] None,
        /// <summary>
        /// LPRServiceStatusHelper counts only this state as a camera warning. Every other state
        /// except None counts as a camera error.
        /// </summary>
        [EnumMember] IntradaProcessWarning,
        [EnumMember] CameraNotAvailable,
        [EnumMember] VideoSourceLicenseInvalid,
        [EnumMember] VideoSourceLicenseExpired,
        [EnumMember] CountryModuleLicenseInvalid,
        [EnumMember] CountryModuleLicenseExpired,
        [EnumMember] FailedToStartIntradaProcess,
        [EnumMember] FailedToStartIntradaProcessNoCountry,
        [EnumMember] IntradaProcessError,
        [EnumMember] VideoFeedLost,
        [EnumMember] UnknownError
    }

    /// <summary>
    /// One LPR camera's entry in GetStatusResp and TestPreviewGetStatusResp.
    /// ServiceStatusUserControl binds its camera list to an array of these.
    /// </summary>
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class VideoSourceStatus
    {
        [DataMember] public Guid Id { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public float FrameRate { get; set; }
        [DataMember] public VideoSourceError Errors { get; set; }
    }

    /// <summary>
    /// The service's plate counters.
    /// </summary>
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class ServerStatus
    {
        [DataMember] public long TotalDetectedLicensePlates { get; set; }
        [DataMember] public int PendingDetectedLicensePlates { get; set; }
    }

    /// <summary>
    /// Vertices of a plate's BoundingBox. This Point is in the DataContracts namespace, so a file
    /// that also imports System.Drawing or System.Windows must qualify the name.
    /// </summary>
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class Point
    {
        [DataMember] public float X { get; set; }
        [DataMember] public float Y { get; set; }
    }

    /// <summary>
    /// A plate read by an LPR camera. Also written with XmlSerializer to the plate cache file.
    /// </summary>
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class DetectedLicensePlate
    {
        [DataMember] public FQID VideoSourceId { get; set; }
        [DataMember] public FQID CameraId { get; set; }
        [DataMember] public string CameraName { get; set; }
        [DataMember] public DateTime Time { get; set; }
        [DataMember] public string RegistrationNumber { get; set; }
        [DataMember] public float Confidence { get; set; }
        [DataMember] public string Country { get; set; }
        [DataMember] public string Style { get; set; }
        [DataMember] public float CharacterHeight { get; set; }
        [DataMember] public Point[] BoundingBox { get; set; }
    }

    /// <summary>Base of every request: the management server the caller belongs to.</summary>
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class ParamsBase
    {
        /// <summary>
        /// A request that omits this member arrives with Guid.Empty, because data members are
        /// optional by default.
        /// </summary>
        [DataMember] public Guid ManagementServerId { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class GetVersionParams : ParamsBase { }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class GetVersionResp
    {
        [DataMember] public string Version { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class GetStatusParams : ParamsBase { }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class GetStatusResp
    {
        /// <summary>
        /// LPRServiceStatusHelper reads Errors and VideoSourceStatuses from this response, treating
        /// a null array as no cameras, and does not read Status.
        /// </summary>
        [DataMember] public ServiceErrors Errors { get; set; }
        [DataMember] public ServerStatus Status { get; set; }
        [DataMember] public VideoSourceStatus[] VideoSourceStatuses { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class GetIntradaCountryModulesParams : ParamsBase { }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class GetIntradaCountryModulesResp
    {
        [DataMember] public string[] CountryModules { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class GetDetectedLicensePlatesParams : ParamsBase
    {
        /// <summary>How long the call waits for a first plate; zero returns at once.</summary>
        [DataMember] public TimeSpan CallHangTime { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class GetDetectedLicensePlatesResp
    {
        [DataMember] public DetectedLicensePlate[] DetectedLicensePlates { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class SystemConfigurationHasChangedParams : ParamsBase { }

    /// <summary>
    /// The response has no members, but the operation still returns a typed object.
    /// </summary>
    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class SystemConfigurationHasChangedResp { }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class TestPreviewStartParams : ParamsBase
    {
        /// <summary>The LPR camera to try, in the form VideoSourceItem.DeserializeItem reads.</summary>
        [DataMember] public string SerializedVideoSourceItem { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class TestPreviewStartResp
    {
        /// <summary>
        /// The Stop, GetStatus and GetDetectedLicensePlates test preview params each carry a
        /// TestPreviewId of the same type.
        /// </summary>
        [DataMember] public Guid TestPreviewId { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class TestPreviewStopParams : ParamsBase
    {
        [DataMember] public Guid TestPreviewId { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class TestPreviewStopResp { }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class TestPreviewGetStatusParams : ParamsBase
    {
        [DataMember] public Guid TestPreviewId { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class TestPreviewGetStatusResp
    {
        /// <summary>
        /// Holds a single VideoSourceStatus rather than an array.
        /// </summary>
        [DataMember] public VideoSourceStatus VideoSourceStatus { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class TestPreviewGetDetectedLicensePlatesParams : ParamsBase
    {
        [DataMember] public Guid TestPreviewId { get; set; }
        /// <summary>
        /// Left unset, this is TimeSpan.Zero.
        /// </summary>
        [DataMember] public TimeSpan CallHangTime { get; set; }
    }

    [DataContract(Namespace = WebServiceSettings.Namespace)]
    public class TestPreviewGetDetectedLicensePlatesResp
    {
        [DataMember] public DetectedLicensePlate[] DetectedLicensePlates { get; set; }
    }
}
