using System;

namespace Gallerel.Agent.Core;
/// <summary>
/// Additional parameters based on transport file type, FTP,FileShare,SFTP etc
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class AdditionalParametersAttribute : Attribute
{
    /// <summary>
    /// A class may carry several of these, one per template name.
    /// </summary>
    public AdditionalParametersAttribute(string templateName)
    {
    }
}
