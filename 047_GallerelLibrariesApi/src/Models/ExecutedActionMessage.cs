/*
 * Carries the outcome of an action as a success flag plus a text message.
 */
using System;

namespace Gallerel.Libraries.Service.Models
{
    [Serializable]
    public class ExecutedActionMessage
    {
        public bool StatusOk { get; set; }
        public string Message { get; set; }
    }
}
