#region Entities

#region Account

[System.Runtime.Serialization.DataContractAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
public enum AccountAddress2_FreightTermsCode
{

	[System.Runtime.Serialization.EnumMemberAttribute()]
	DefaultValue = 1,
}

#endregion

#endregion
