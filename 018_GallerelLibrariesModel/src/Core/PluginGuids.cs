/*
 * Fixed identifiers of the built-in alarm plugins; each getter parses its string again on every
 * read, and AlarmAssembly.Type maps them to labels.
 */
using System;

namespace Gallerel.Libraries.Model.Core;

public class PluginGuids
{
    public static Guid Email => Guid.Parse("6188EF88-96E6-4ce8-8460-02F5B369B87D");
    public static Guid EmailOptions => Guid.Parse("7DA62B73-5CC3-4520-BF4B-77990B7DD1F6");
    public static Guid EventLog => Guid.Parse("1847E225-50B7-4725-9428-E77373F68BE7");
    public static Guid Webhook => Guid.Parse("CB6FBDFB-DDDE-4D4C-9714-A446CA573BCB");
}
