/*
 * Holds the shared timeout of 100 seconds for Boomi API calls.
 */
using System;
using Polly;

namespace Gallerel.Agent.Boomi.Services
{
    public static class BoomiHttpClientDefaults
    {
        public static readonly TimeSpan BoomiApiTimeout = TimeSpan.FromSeconds(100);
    }
}
