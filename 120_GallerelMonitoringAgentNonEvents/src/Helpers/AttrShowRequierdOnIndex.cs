/*
 * Attribute that marks a member as required and stores a caller-supplied show condition string in
 * ngShow.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Models.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

namespace Gallerel.MonitoringAgent.NonEvents.Helpers
{
    public class AttrShowRequierdOnIndex : AttributeRequired
    {
        public AttrShowRequierdOnIndex(String showOn)
        {
            this.ngShow = showOn;
            // Required is always true here, so instances differ only in the stored condition.
            Required = true;
        }
        public string ngShow { get; set; }
    }
}
