using System;
using System.Drawing;

namespace VideoOS.LPR.Common.Config
{
    /// <summary>
    /// The recognition settings and stopping criterion an LPR camera hands to its engine.
    /// </summary>
    public interface IVideoSourceConfig
    {
        RecognitionSettings RecognitionSettings { get; }
        StoppingCriterion StoppingCriterion { get; }
    }

    /// <summary>
    /// Where and how plates are looked for in the image.
    /// </summary>
    public class RecognitionSettings
    {
        /// <summary>Area of the image searched; empty for the whole image or the mask.</summary>
        public RectangleF Area { get; set; }
        /// <summary>Bit mask of the searched pixels, used when no area is set.</summary>
        public byte[] Mask { get; set; }
        public Size MaskSize { get; set; }
        /// <summary>Smallest and largest character height, in pixels.</summary>
        public float MinHeight { get; set; }
        public float MaxHeight { get; set; }
        /// <summary>Rotation of the plates in the image, in degrees.</summary>
        public float Angle { get; set; }
        public bool Flipped { get; set; }
        public bool Inverted { get; set; }
    }

    /// <summary>
    /// When the engine stops working on a plate, and the frame rate it analyses.
    /// </summary>
    public class StoppingCriterion
    {
        /// <summary>Longest time spent on one plate, in milliseconds.</summary>
        public int TimeLimit { get; set; }
        public float MinConfidence { get; set; }
        public int MaxPlates { get; set; }
        public float RejectConfidence { get; set; }
        public bool Interlaced { get; set; }
        public float FrameRate { get; set; }
    }
}
