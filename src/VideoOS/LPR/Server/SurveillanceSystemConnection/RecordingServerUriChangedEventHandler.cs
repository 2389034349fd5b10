/*
 * Declares the callback shape for a recording server's id and new URI.
 */
using System;

namespace VideoOS.LPR.Server.SurveillanceSystemConnection
{
    public delegate void RecordingServerUriChangedEventHandler(object sender, Guid id, Uri uri);
}
