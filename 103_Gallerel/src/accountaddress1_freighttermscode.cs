#region Entities

#region Account

[System.Runtime.Serialization.DataContractAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("CrmSvcUtil", "7.1.0000.1059")]
public enum AccountAddress1_FreightTermsCode
{

	[System.Runtime.Serialization.EnumMemberAttribute()]
	FOB = 1,

	[System.Runtime.Serialization.EnumMemberAttribute()]
	NoCharge = 2,
}

#endregion

#endregion
