/*
 * Marked obsolete with error set to true, so any use fails to compile and points to
 * MessageRequired.
 */
using System;
using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.AutoFields.Messages.Interfaces;

namespace Gallerel.Agent.Core.AutoFields.Messages
{
    [Obsolete("MessageRequierd is deprecated, use MessageRequired instead", true)]
    public class MessageRequierd:IMessage
    {
        public string required { get; set; }

    }
}
