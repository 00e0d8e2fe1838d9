#region Using Directives

using System.Collections.Generic;
using System.Runtime.Serialization;

#endregion Using Directives

namespace Cyretix.As.Oib.DisplayService.Contracts.Data
{
    /// <summary>
    /// A viewer, known by its path: a station path such as "Line1/Station1", or a line path such
    /// as "Line1" for the line-control viewer of that line.
    /// </summary>
    [DataContract]
    public class ViewerRegistration
    {
        [DataMember]
        public string ViewerPath { get; set; }
    }

    /// <summary>
    /// The registration the service gave a client; it goes with every send and state query.
    /// </summary>
    [DataContract]
    public class ClientRegistration
    {
        [DataMember]
        public string ClientGUID { get; set; }
    }

    /// <summary>
    /// A custom answer the operator can give to a message.
    /// </summary>
    [DataContract]
    public class Answer
    {
        private List<Answer> _subAnswersNew;

        [DataMember]
        public string AnswerText { get; set; }

        /// <summary>
        /// Never null: an answer without sub-answers has an empty list.
        /// </summary>
        [DataMember]
        public List<Answer> SubAnswersNew
        {
            get { return _subAnswersNew ?? (_subAnswersNew = new List<Answer>()); }
            set { _subAnswersNew = value; }
        }
    }

    /// <summary>
    /// The state of a sent message, such as "Shown", "Confirmed" or "Revoked".
    /// </summary>
    [DataContract]
    public class MessageState
    {
        [DataMember]
        public string MessageGUID { get; set; }

        [DataMember]
        public string MessageText { get; set; }

        [DataMember]
        public string State { get; set; }
    }

    /// <summary>
    /// The viewer a message is shown on.
    /// </summary>
    [DataContract]
    public class MessageDeliveryDetails
    {
        [DataMember]
        public ViewerRegistration Viewer { get; set; }
    }
}
