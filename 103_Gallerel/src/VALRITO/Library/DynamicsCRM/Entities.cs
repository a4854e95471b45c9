using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Diagnostics;
using Microsoft.Xrm.Sdk;

namespace VALRITO.Library.DynamicsCRM
{
	#region Entities

	#region CampaignType

	/// <summary>
	/// 'CampaignType'.<br />
	/// 
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum CampaignTypeCode
	{
		
		[EnumMember] Advertisement = 1,
		
		[EnumMember] DirectMarketing = 2,
		
		[EnumMember] Event = 3,
		
		[EnumMember] Cobranding = 4,
		
		[EnumMember] Other = 5,
	}
	#endregion
	#region ChannelPropertyDataType

	/// <summary>
	/// 'ChannelPropertyDataType'.<br />
	/// Specifies the data type for the field.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ChannelPropertyDataType
	{
		
		[EnumMember] FloatingPointNumber = 0,
		
		[EnumMember] SingleLineOfText = 1,
		
		[EnumMember] WholeNumber = 2,
	}
	#endregion
	#region ColumnMappingProcessCode

	/// <summary>
	/// 'ProcessCode'.<br />
	/// Select the treatment of the column while importing data.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ColumnMappingProcessCode
	{
		
		[EnumMember] Process = 1,
		
		[EnumMember] Ignore = 2,
		
		[EnumMember] Internal = 3,
	}
	#endregion
	#region CompetitorAddress1_AddressTypeCode

	/// <summary>
	/// 'Address1_AddressTypeCode'.<br />
	/// Select the first address type.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum CompetitorAddress1_AddressTypeCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region CompetitorAddress1_ShippingMethodCode

	/// <summary>
	/// 'Address1_ShippingMethodCode'.<br />
	/// Select the default shipping method for the primary competitor address.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum CompetitorAddress1_ShippingMethodCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region CompetitorAddress2_AddressTypeCode

	/// <summary>
	/// 'Address2_AddressTypeCode'.<br />
	/// Select the second address type.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum CompetitorAddress2_AddressTypeCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region CompetitorAddress2_ShippingMethodCode

	/// <summary>
	/// 'Address2_ShippingMethodCode'.<br />
	/// Select the default shipping method for the secondary competitor address.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum CompetitorAddress2_ShippingMethodCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ConnectionRecord1ObjectTypeCode

	/// <summary>
	/// 'Record1ObjectTypeCode'.<br />
	/// Select the type of the first record in this connection.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ConnectionRecord1ObjectTypeCode
	{
		
		[EnumMember] Fax = 4204,
		
		[EnumMember] Email = 4202,
		
		[EnumMember] Campaign = 4400,
		
		[EnumMember] Territory = 2013,
		
		[EnumMember] SocialActivity = 4216,
		
		[EnumMember] MarketingList = 4300,
		
		[EnumMember] Order = 1088,
		
		[EnumMember] Lead = 4,
		
		[EnumMember] Opportunity = 3,
		
		[EnumMember] Activity = 4200,
		
		[EnumMember] Contract = 1010,
		
		[EnumMember] SchedulingGroup = 4005,
		
		[EnumMember] ProfileAlbum = 10000,
		
		[EnumMember] KnowledgeBaseRecord = 9930,
		
		[EnumMember] FacilityEquipment = 4000,
		
		[EnumMember] ResourceGroup = 4007,
		
		[EnumMember] RecurringAppointment = 4251,
		
		[EnumMember] Competitor = 123,
		
		[EnumMember] Account = 1,
		
		[EnumMember] Goal = 9600,
		
		[EnumMember] CampaignActivity = 4402,
		
		[EnumMember] Letter = 4207,
		
		[EnumMember] Quote = 1084,
		
		[EnumMember] Position = 50,
		
		[EnumMember] ProcessSession = 4710,
		
		[EnumMember] Team = 9,
		
		[EnumMember] PhoneCall = 4210,
		
		[EnumMember] Task = 4212,
		
		[EnumMember] SocialProfile = 99,
		
		[EnumMember] Case = 112,
		
		[EnumMember] Contact = 2,
		
		[EnumMember] PriceList = 1022,
		
		[EnumMember] Appointment = 4201,
		
		[EnumMember] Entitlement = 9700,
		
		[EnumMember] Invoice = 1090,
		
		[EnumMember] ServiceActivity = 4214,
		
		[EnumMember] User = 8,
	}
	#endregion
	#region ConnectionRecord2ObjectTypeCode

	/// <summary>
	/// 'Record2ObjectTypeCode'.<br />
	/// Select the type of the second record in this connection.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ConnectionRecord2ObjectTypeCode
	{
		
		[EnumMember] SocialProfile = 99,
		
		[EnumMember] MarketingList = 4300,
		
		[EnumMember] Campaign = 4400,
		
		[EnumMember] Territory = 2013,
		
		[EnumMember] SocialActivity = 4216,
		
		[EnumMember] PriceList = 1022,
		
		[EnumMember] Order = 1088,
		
		[EnumMember] Lead = 4,
		
		[EnumMember] Opportunity = 3,
		
		[EnumMember] Activity = 4200,
		
		[EnumMember] Contract = 1010,
		
		[EnumMember] SchedulingGroup = 4005,
		
		[EnumMember] ProfileAlbum = 10000,
		
		[EnumMember] KnowledgeBaseRecord = 9930,
		
		[EnumMember] FacilityEquipment = 4000,
		
		[EnumMember] ResourceGroup = 4007,
		
		[EnumMember] RecurringAppointment = 4251,
		
		[EnumMember] Competitor = 123,
		
		[EnumMember] Account = 1,
		
		[EnumMember] CampaignActivity = 4402,
		
		[EnumMember] Position = 50,
		
		[EnumMember] Goal = 9600,
		
		[EnumMember] Email = 4202,
		
		[EnumMember] PhoneCall = 4210,
		
		[EnumMember] ProcessSession = 4710,
		
		[EnumMember] Team = 9,
		
		[EnumMember] Task = 4212,
		
		[EnumMember] Fax = 4204,
		
		[EnumMember] Appointment = 4201,
		
		[EnumMember] ServiceActivity = 4214,
		
		[EnumMember] Contact = 2,
		
		[EnumMember] Case = 112,
		
		[EnumMember] User = 8,
		
		[EnumMember] Letter = 4207,
		
		[EnumMember] Quote = 1084,
		
		[EnumMember] Entitlement = 9700,
		
		[EnumMember] Invoice = 1090,
	}
	#endregion
	#region ConstraintBasedGroupGroupTypeCode

	/// <summary>
	/// 'GroupTypeCode'.<br />
	/// Select whether this is a static list or a dynamic group.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ConstraintBasedGroupGroupTypeCode
	{
		
		[EnumMember] Static = 0,
		
		[EnumMember] Dynamic = 1,
		
		[EnumMember] Hidden = 2,
	}
	#endregion
	#region ContactAccountRoleCode

	/// <summary>
	/// 'AccountRoleCode'.<br />
	/// Select the role of the contact within the company, such as decision maker, employee, or influencer.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAccountRoleCode
	{
		
		[EnumMember] DecisionMaker = 1,
		
		[EnumMember] Employee = 2,
		
		[EnumMember] Influencer = 3,
	}
	#endregion
	#region ContactAddress1_AddressTypeCode

	/// <summary>
	/// 'Address1_AddressTypeCode'.<br />
	/// Select the first address type.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress1_AddressTypeCode
	{
		
		[EnumMember] BillTo = 1,
		
		[EnumMember] ShipTo = 2,
		
		[EnumMember] Primary = 3,
		
		[EnumMember] Other = 4,
	}
	#endregion
	#region ContactAddress1_FreightTermsCode

	/// <summary>
	/// 'Address1_FreightTermsCode'.<br />
	/// Select a shipping term for the first address, such as FOB - Freight On Board or No Charge.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress1_FreightTermsCode
	{
		
		[EnumMember] FOB = 1,
		
		[EnumMember] NoCharge = 2,
	}
	#endregion
	#region ContactAddress1_ShippingMethodCode

	/// <summary>
	/// 'Address1_ShippingMethodCode'.<br />
	/// Select the first shipping method for deliveries sent to this address.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress1_ShippingMethodCode
	{
		
		[EnumMember] Airborne = 1,
		
		[EnumMember] DHL = 2,
		
		[EnumMember] FedEx = 3,
		
		[EnumMember] UPS = 4,
		
		[EnumMember] PostalMail = 5,
		
		[EnumMember] FullLoad = 6,
		
		[EnumMember] WillCall = 7,
	}
	#endregion
	#region ContactAddress2_AddressTypeCode

	/// <summary>
	/// 'Address2_AddressTypeCode'.<br />
	/// Select the second address type.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress2_AddressTypeCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactAddress2_FreightTermsCode

	/// <summary>
	/// 'Address2_FreightTermsCode'.<br />
	/// Select a shipping term for the second address, such as FOB - Freight On Board or No Charge.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress2_FreightTermsCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactAddress2_ShippingMethodCode

	/// <summary>
	/// 'Address2_ShippingMethodCode'.<br />
	/// Select the second shipping method for deliveries sent to this address.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress2_ShippingMethodCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactAddress3_AddressTypeCode

	/// <summary>
	/// 'Address3_AddressTypeCode'.<br />
	/// Select the third address type.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress3_AddressTypeCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactAddress3_FreightTermsCode

	/// <summary>
	/// 'Address3_FreightTermsCode'.<br />
	/// Select a shipping term for the third address, such as FOB - Freight On Board or No Charge.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress3_FreightTermsCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactAddress3_ShippingMethodCode

	/// <summary>
	/// 'Address3_ShippingMethodCode'.<br />
	/// Select the third shipping method for deliveries sent to this address.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactAddress3_ShippingMethodCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactCustomerSizeCode

	/// <summary>
	/// 'CustomerSizeCode'.<br />
	/// Select the size category or range of the contact for segmentation and reporting purposes.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactCustomerSizeCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactCustomerTypeCode

	/// <summary>
	/// 'CustomerTypeCode'.<br />
	/// Select a category to identify the contact's customer type for segmentation and reporting purposes.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactCustomerTypeCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactEducationCode

	/// <summary>
	/// 'EducationCode'.<br />
	/// Select the contact's highest level of education.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactEducationCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactFamilyStatusCode

	/// <summary>
	/// 'FamilyStatusCode'.<br />
	/// Select whether the contact is single, married, divorced, or widowed.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactFamilyStatusCode
	{
		
		[EnumMember] Single = 1,
		
		[EnumMember] Married = 2,
		
		[EnumMember] Divorced = 3,
		
		[EnumMember] Widowed = 4,
	}
	#endregion
	#region ContactGenderCode

	/// <summary>
	/// 'GenderCode'.<br />
	/// Select the contact's gender for use in customized greetings and customized envelopes.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactGenderCode
	{
		
		[EnumMember] Male = 1,
		
		[EnumMember] Female = 2,
	}
	#endregion
	#region ContactHasChildrenCode

	/// <summary>
	/// 'HasChildrenCode'.<br />
	/// Select whether the contact has children, which can be useful to know for segmentation or customer service issues.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactHasChildrenCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactLeadSourceCode

	/// <summary>
	/// 'LeadSourceCode'.<br />
	/// Select the lead source category for the contact.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactLeadSourceCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactPaymentTermsCode

	/// <summary>
	/// 'PaymentTermsCode'.<br />
	/// Select the contact's time period for paying invoices or meeting other payment terms.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactPaymentTermsCode
	{
		
		[EnumMember] Net30 = 1,
		
		[EnumMember] _210Net30 = 2,
		
		[EnumMember] Net45 = 3,
		
		[EnumMember] Net60 = 4,
	}
	#endregion
	#region ContactPreferredAppointmentDayCode

	/// <summary>
	/// 'PreferredAppointmentDayCode'.<br />
	/// Select the day of the week on which the contact prefers to have appointments.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactPreferredAppointmentDayCode
	{
		
		[EnumMember] Sunday = 0,
		
		[EnumMember] Monday = 1,
		
		[EnumMember] Tuesday = 2,
		
		[EnumMember] Wednesday = 3,
		
		[EnumMember] Thursday = 4,
		
		[EnumMember] Friday = 5,
		
		[EnumMember] Saturday = 6,
	}
	#endregion
	#region ContactPreferredAppointmentTimeCode

	/// <summary>
	/// 'PreferredAppointmentTimeCode'.<br />
	/// Select the time of day on which the contact prefers to have appointments.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactPreferredAppointmentTimeCode
	{
		
		[EnumMember] Morning = 1,
		
		[EnumMember] Afternoon = 2,
		
		[EnumMember] Evening = 3,
	}
	#endregion
	#region ContactPreferredContactMethodCode

	/// <summary>
	/// 'PreferredContactMethodCode'.<br />
	/// Select the preferred method of contact. Available options are Any, Email, Phone, Fax, and Mail.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactPreferredContactMethodCode
	{
		
		[EnumMember] Any = 1,
		
		[EnumMember] Email = 2,
		
		[EnumMember] Phone = 3,
		
		[EnumMember] Fax = 4,
		
		[EnumMember] Mail = 5,
	}
	#endregion
	#region ContactShippingMethodCode

	/// <summary>
	/// 'ShippingMethodCode'.<br />
	/// Select a default shipping method for deliveries sent to the contact's address.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactShippingMethodCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContactTerritoryCode

	/// <summary>
	/// 'TerritoryCode'.<br />
	/// Select the territory that the contact belongs to business or sales territories.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContactTerritoryCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContractAllotmentTypeCode

	/// <summary>
	/// 'AllotmentTypeCode'.<br />
	/// Select the allotment types to be tracked against this contract.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContractAllotmentTypeCode
	{
		
		[EnumMember] NumberofCases = 1,
		
		[EnumMember] Time = 2,
		
		[EnumMember] CoverageDates = 3,
	}
	#endregion
	#region ContractBillingFrequencyCode

	/// <summary>
	/// 'BillingFrequencyCode'.<br />
	/// Select the frequency at which the customer should be invoiced for the contract.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContractBillingFrequencyCode
	{
		
		[EnumMember] Monthly = 1,
		
		[EnumMember] Bimonthly = 2,
		
		[EnumMember] Quarterly = 3,
		
		[EnumMember] Semiannually = 4,
		
		[EnumMember] Annually = 5,
	}
	#endregion
	#region ContractContractServiceLevelCode

	/// <summary>
	/// 'ContractServiceLevelCode'.<br />
	/// Select the service level that the customer receives for the contract, such as gold, silver, or bronze.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContractContractServiceLevelCode
	{
		
		[EnumMember] Gold = 1,
		
		[EnumMember] Silver = 2,
		
		[EnumMember] Bronze = 3,
	}
	#endregion
	#region ContractDetailContractStateCode

	/// <summary>
	/// 'ContractActiveValue'.<br />
	/// Shows the current status of the contract.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContractDetailContractStateCode
	{
		
		[EnumMember] Draft = 0,
		
		[EnumMember] Invoiced = 1,
		
		[EnumMember] Active = 2,
		
		[EnumMember] OnHold = 3,
		
		[EnumMember] Canceled = 4,
		
		[EnumMember] Expired = 5,
	}
	#endregion
	#region ContractDetailServiceContractUnitsCode

	/// <summary>
	/// 'ServiceContractUnitsCode'.<br />
	/// Select the unit used to track the service contract allotment for the contract line item.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContractDetailServiceContractUnitsCode
	{
		
		[EnumMember] DefaultValue = 1,
	}
	#endregion
	#region ContractTemplateAllotmentTypeCode

	/// <summary>
	/// 'AllotmentTypeCode'.<br />
	/// Select the allotment types to be tracked against the contract template.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContractTemplateAllotmentTypeCode
	{
		
		[EnumMember] NumberofCases = 1,
		
		[EnumMember] Time = 2,
		
		[EnumMember] CoverageDates = 3,
	}
	#endregion
	#region ContractTemplateBillingFrequencyCode

	/// <summary>
	/// 'BillingFrequencyCode'.<br />
	/// Select the frequency at which the customer should be invoiced for the contract template.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContractTemplateBillingFrequencyCode
	{
		
		[EnumMember] Monthly = 1,
		
		[EnumMember] Bimonthly = 2,
		
		[EnumMember] Quarterly = 3,
		
		[EnumMember] Semiannually = 4,
		
		[EnumMember] Annually = 5,
	}
	#endregion
	#region ContractTemplateContractServiceLevelCode

	/// <summary>
	/// 'ContractServiceLevelCode'.<br />
	/// Select the service level that the service contract will automatically have, such as gold, silver, or bronze.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ContractTemplateContractServiceLevelCode
	{
		
		[EnumMember] Gold = 1,
		
		[EnumMember] Silver = 2,
		
		[EnumMember] Bronze = 3,
	}
	#endregion
	#region ConvertRuleSourceTypeCode

	/// <summary>
	/// 'SourceTypeCode'.<br />
	/// Select where the conversion rule comes from, the incoming social monitoring stream or email message.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum ConvertRuleSourceTypeCode
	{
		
		[EnumMember] SocialMonitoring = 1,
		
		[EnumMember] Email = 2,
	}
	#endregion
	#region CustomerAddressAddressTypeCode

	/// <summary>
	/// 'AddressTypeCode'.<br />
	/// Select the address type for the customer.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum CustomerAddressAddressTypeCode
	{
		
		[EnumMember] BillTo = 1,
		
		[EnumMember] ShipTo = 2,
		
		[EnumMember] Primary = 3,
		
		[EnumMember] Other = 4,
	}
	#endregion
	#region CustomerAddressFreightTermsCode

	/// <summary>
	/// 'FreightTermsCode'.<br />
	/// Select the freight terms for the customer address.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum CustomerAddressFreightTermsCode
	{
		
		[EnumMember] FOB = 1,
		
		[EnumMember] NoCharge = 2,
	}
	#endregion
	#region CustomerAddressShippingMethodCode

	/// <summary>
	/// 'ShippingMethodCode'.<br />
	/// Select the shipping method for the customer address.
	/// </summary>
	[GeneratedCode("CrmSvcUtil", "7.1.0000.1059")]
	[DataContract]
	public enum CustomerAddressShippingMethodCode
	{
		
		[EnumMember] Airborne = 1,
		
		[EnumMember] DHL = 2,
		
		[EnumMember] FedEx = 3,
		
		[EnumMember] UPS = 4,
		
		[EnumMember] PostalMail = 5,
		
		[EnumMember] FullLoad = 6,
		
		[EnumMember] WillCall = 7,
	}
	#endregion
	#endregion
}
