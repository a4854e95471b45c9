#region Entities

#region Account

[System.Runtime.Serialization.DataContractAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
public enum AccountAddress1_ShippingMethodCode
{

	[System.Runtime.Serialization.EnumMemberAttribute()]
	Airborne = 1,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	DHL = 2,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	FedEx = 3,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	UPS = 4,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	PostalMail = 5,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	FullLoad = 6,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	WillCall = 7,
}

#endregion

#endregion
