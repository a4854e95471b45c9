/*
 * Maps a 403 response body to a failure reason: a body mentioning "Referer" in any casing gives
 * RefererRequired, and a null body or any other body gives Forbidden.
 */
using System;

namespace Gallerel.Agent.NonEvents.Services;

internal static class ForbiddenResponseClassifier
{
    private const string RefererMarker = "Referer";

    internal static FlowSearchFailureReason Classify(string responseBody)
    {
        if (responseBody == null || !responseBody.Contains(RefererMarker, StringComparison.OrdinalIgnoreCase))
        {
            return FlowSearchFailureReason.Forbidden;
        }

        return FlowSearchFailureReason.RefererRequired;
    }
}
