#region Using Directives

using System.Runtime.Serialization;

#endregion Using Directives

namespace Cyretix.As.Oib.DisplayService.Contracts.Faults
{
    /// <summary>
    /// The fault every Display Service operation declares.
    /// </summary>
    [DataContract]
    public class DisplayServiceFault
    {
        [DataMember]
        public string Reason { get; set; }
    }
}
