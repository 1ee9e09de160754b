namespace FrameworkBO.CardProc
{
    using System.Runtime.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name = "PURCH_Type", Namespace = "http://schemas.datacontract.org/2004/07/EP.Enterprise.API")]
    public enum PURCH_Type : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        notSet = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CPSwipe = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ManKey = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CPSwipeFBTrack1 = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CPSwipeFBTrack2 = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        EMVchip = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CtlsMSD = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CtlsEMV = 7,
    }
}
