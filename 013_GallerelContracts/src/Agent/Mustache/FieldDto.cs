using Gallerel.Contracts.Agent.Mustache.Interfaces;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallerel.Contracts.Agent.Mustache
{
    /// <summary>
    /// An action input field whose type travels as a lowercase string in Type, with FieldType
    /// giving the enum view of it.
    /// </summary>
    [Serializable]
    public class FieldDto : IField
    {
        /// <summary>
        /// Represents the name of the output field.
        /// </summary>
        public string? Name { get; set; }

        /// <summary>
        /// Represents the description of the field.
        /// </summary>
        public string? Description { get; set; }

        /// <summary>
        /// Represents the data type of the field.
        /// </summary>
        public string Type { get
            {
                return _fieldType;
            }
            set { 
                _fieldType = value; 
            }
        }

        // For serialization, use a string backing field instead of the enum
        private string _fieldType;

        
        /// <summary>
        /// Field Type property that uses the _fieldType string to parse the string value to the enum type.
        /// This property is ignored when serializing the object since the value is already carried by Type.
        /// </summary>
        [JsonIgnore]
        public FieldTypeDto FieldType
        {
            // Parsing ignores case. A null or unrecognised string gives Object, because TryParse
            // sets result to default (0) on failure.
            get
            {
                FieldTypeDto result = FieldTypeDto.Object;
                // A numeric string also parses. For example, "2" reads as Int.
                _ = Enum.TryParse<FieldTypeDto>(_fieldType, true, out result);
                
                return result;
            }
            set { 
                // Stores the lowercase name, so Bool is written as "bool" and read back
                // case-insensitively.
                _fieldType = Enum.GetName(typeof(FieldTypeDto), value).ToLower();
            }
        }
    }
}
