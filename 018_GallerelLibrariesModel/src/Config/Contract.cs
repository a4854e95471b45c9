/*
 * Contract is a RepositoryItem with optional Service and System references, a TransportContract
 * marked with both Required and TransportContractRequired, optional Integration and Resource
 * lists, and C4 fields for classification and display. The constructor sets the starting state.
 * The component type fields hold a resolved name, icon source, icon reference, description and
 * category next to the assigned ComponentTypeId. GetConfigItemType reports the Contract item type.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Common.Validation;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// Represents the Contract-object in the database.
/// </summary>
[global::System.Serializable]
public class Contract : RepositoryItem
{
   /// <summary>
   /// Gets or sets Contract Id.
   /// </summary>
   public int? ContractId { get; set; }

   /// <summary>
   /// Optional reference to Service.
   /// </summary>
   public Service? Service { get; set; }

   /// <summary>
   /// Optional reference to System.
   /// </summary>
   public System? System { get; set; }

   /// <summary>
   ///<inheritdoc cref="TransportContract"/>
   /// </summary>
   [Required]
   [TransportContractRequired]
   [global::System.ComponentModel.DisplayName("Transport Contract")]
   public TransportContract? TransportContract { get; set; }

   /// <summary>
   /// The message types of the contract's transport contract (the integration page's overview lists them).
   /// </summary>
   [Newtonsoft.Json.JsonIgnore, global::System.Text.Json.Serialization.JsonIgnore]
   public List<MessageType>? MessageTypes => TransportContract?.MessageTypes;

   /// <summary>
   /// Gets or sets list of Integrations.
   /// </summary>
   public List<Integration>? Integrations { get; set; }

   /// <summary>
   /// Gets or sets list of Resources.
   /// </summary>
   public List<Resource>? Resources { get; set; }

   /// <inheritdoc />
   public Contract() : base()
   {
      // Runs after the base constructor, so a new Contract always starts active whatever the base
      // constructor set.
      this.IsActive = true;
      // New contracts start with C4ContainerType 0, the default classification value named in the
      // property's summary.
      this.C4ContainerType = 0;
   }

   /// <summary>
   /// C4 Container/Component classification value. Defaults to 0.
   /// </summary>
   public int C4ContainerType { get; set; }

   /// <summary>
   /// C4 technology label for this Contract (e.g. HTTPS, AMQP, gRPC, REST, EventGrid, File.Directory for Receive, SQL Server for Send).
   /// </summary>
   public string? C4Technology { get; set; }

   /// <summary>
   /// C4 component type id assigned to this Contract used for classification and visual rendering.
   /// </summary>
   public int? ComponentTypeId { get; set; }

   /// <summary>
   /// Resolved component type name for display purposes.
   /// </summary>
   public string? ComponentTypeName { get; set; }

   /// <summary>
   /// Resolved component type icon source for display (0=None, 1=Upload, 2=Url, 3=Embedded).
   /// </summary>
   public int? ComponentTypeIconSource { get; set; }

   /// <summary>
   /// Resolved component type icon reference for display (file path, URL, or embedded resource name).
   /// </summary>
   public string? ComponentTypeIconReference { get; set; }

   /// <summary>
   /// Resolved component type description for display purposes.
   /// </summary>
   public string? ComponentTypeDescription { get; set; }

   /// <summary>
   /// Resolved component type category for display purposes.
   /// </summary>
   public string? ComponentTypeCategory { get; set; }

   /// <summary>
   /// Get the DatabaseItemType.
   /// </summary>
   /// <returns><see cref="ConfigItemTypes"/>.</returns>
   public override ConfigItemTypes GetConfigItemType()
   {
      // Always returns Contract, which lets code that works with RepositoryItem tell a contract
      // apart from other item kinds.
      return ConfigItemTypes.Contract;
   }
}

/// <summary>
/// Class TransportContractRequired Attribute.
/// </summary>
/// <seealso cref="ValidationAttribute" />
public class TransportContractRequiredAttribute : ValidationAttribute
{
   /// <summary>
   /// Checks the whole nested TransportContract, not just that one is present, and reports
   /// only its first error.
   /// </summary>
   protected override ValidationResult IsValid(object value, ValidationContext validationContext)
   {
      // A missing transport contract fails here with a fixed message, so the nested
      // validator never receives null.
      if (value == null)
      {
         // Names the member by its display name ("Transport Contract"), so the error is
         // tied to the field as the user sees it.
         return new ValidationResult("The TransportContract field is required.", new List<string> { validationContext.DisplayName });
      }

      // The cast holds because the attribute sits only on the TransportContract property; on
      // a member of any other type it would throw InvalidCastException.
      var result = EntityValidator.Validate<TransportContract>((TransportContract)value);

      if (result.HasError)
      {
         // Only the first nested error is surfaced; any later errors stay hidden until that
         // one is resolved.
         var firstError = result.Errors.First();

         // Prefixes each nested member name with the outer member, e.g. "Name" becomes
         // "TransportContract.Name", so the error maps to the nested field.
         IEnumerable<string> memberNames = firstError.MemberNames.Select(mn => validationContext.MemberName + "." + mn);

         return new ValidationResult(firstError.ErrorMessage, memberNames);
      }

      // Reached only when the transport contract is present and has no errors of its own.
      return ValidationResult.Success;
   }
}
