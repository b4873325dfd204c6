namespace NorsaVio.Network.Requests.Chat
{
    /// <summary>
    /// Reports a chat line (its id) and its sender's nick.
    /// </summary>
    public class ChatMessageComplaintRequest : APIRequest
    {
        public string id;
        public string fromnick;
        public ChatMessageComplaintRequest() : base("complaint") { }
    }
}
