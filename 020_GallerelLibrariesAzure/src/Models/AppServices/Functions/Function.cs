/*
 * Function resource model whose Name and Id are split on '/' to give the owning site and resource
 * group.
 */
using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;
using System;

namespace Gallerel.Libraries.Azure.Models.AppServices.Functions;

public class Function : AzureResource
{
    public string SiteName
    {
        get
        {
            // For Name "myapp/myfunc" this returns "myapp"; a name with no slash, or a null or
            // blank one, comes back unchanged.
            if (!string.IsNullOrWhiteSpace(Name) && Name.Contains("/"))
            {
                return Name.Split('/')[0];
            }

            return Name;
        }
    }

    [JsonProperty("properties")]
    public FunctionProperties Properties { get; set; }

    public string ResourceGroupName
    {
        get
        {
            // Index 4 is the segment after "resourceGroups", as in the Id layout shown in the
            // comment below.
            if (!string.IsNullOrWhiteSpace(Id) && Id.Contains("/"))
            {
                // Skip /subscriptions/{subscriptionId}/resourceGroups/    => get first value after "/resourceGroups/"
                return Id.Split('/')[4];
            }

            return null;
        }
    }
}
