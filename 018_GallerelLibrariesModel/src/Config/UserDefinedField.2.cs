using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Discovery;
using Gallerel.Libraries.Model.Log;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Defines how the Message Model object will construct Message Fingerprint
    /// </summary>
    [Serializable]
    public class UserDefinedField
    {
        /// <summary>
        /// New fields start active.
        /// </summary>
        public UserDefinedField()
        { 
            IsActive = true;
        }

        public int? UserDefinedFieldId { get; set; }

        [Required]
        public string Name { get; set; }


        public string Description { get; set; }

        /// <summary>
        /// XPath when Expression Type is Xpath
        /// </summary>
        public string Xpath { get; set; }

        /// <summary>
        /// RegEx pattern for ExpressionType RegEx
        /// </summary>
        public string RegEx { get; set; }

        public bool IsActive { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// The audit fields can only be set from inside this assembly.
        /// </summary>
        public string CreatedBy { get; internal set; }

        public DateTime Created { get; internal set; }

        public string ChangedBy { get; internal set; }

        public DateTime Changed { get; internal set; }

        public IList<MessageType> MessageTypes { get; set; }

        public UserDefinedFieldType UserDefinedFieldType { get; set; }

        //WriteOnly, to be used by plugin to avoid having to convert.
        public int UserDefinedFieldTypeValue { set { UserDefinedFieldType = (UserDefinedFieldType)Enum.Parse(typeof(UserDefinedFieldType), value.ToString()); } }

        /// <summary>
        /// Collection of any expression values with this UDF
        /// </summary>
        public IList<UserDefinedFieldValue> UserDefinedFieldValues { get; set; }
    }
}
