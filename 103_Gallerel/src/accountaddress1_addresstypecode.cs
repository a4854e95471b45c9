#region Entities

#region Account

[System.Runtime.Serialization.DataContractAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
public enum AccountAddress1_AddressTypeCode
{

	[System.Runtime.Serialization.EnumMemberAttribute()]
	BillTo = 1,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	ShipTo = 2,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	Primary = 3,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	Other = 4,
}

#endregion

#endregion
