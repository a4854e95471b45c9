using System.ComponentModel.DataAnnotations;

namespace Gallerel.WebAPICore.Models
{
    /// <summary>
    /// Standard Name for Items.
    /// </summary>
    public class ItemName
    {
        /// <summary>
        /// Name of item. Not displayname.
        /// </summary>
        [Required]
        [StringLength(255)]
        public string Name { get; set; }
    }
}
