/*
 * Declares an empty marker attribute that may be applied only to properties.
 */
using System;

namespace Gallerel.Libraries.SettingsProtection
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ProtectAttribute : Attribute
    {
    }
}
