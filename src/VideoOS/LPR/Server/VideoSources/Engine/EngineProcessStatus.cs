/*
 * Plain holder for an engine process's running, alive, warning, error and recognition-data flags
 * and its frame rate, with no logic.
 */
namespace VideoOS.LPR.Server.VideoSources.Engine
{
    internal class EngineProcessStatus
    {
        public bool IsProcessRunning { get; set; }
        public bool IsProcessAlive { get; set; }
        public bool HasProcessWarnings { get; set; }
        public bool HasProcessErrors { get; set; }
        public bool HasReturnRecognitionData { get; set; }
        public float FrameRate { get; set; }
    }
}
