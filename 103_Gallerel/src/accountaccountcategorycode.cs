#region Entities

#region Account

[System.Runtime.Serialization.DataContractAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
public enum AccountAccountCategoryCode
{

	[System.Runtime.Serialization.EnumMemberAttribute()]
	PreferredCustomer = 1,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	Standard = 2,
}

#endregion

#endregion
