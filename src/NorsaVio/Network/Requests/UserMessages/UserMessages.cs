/*
 * Player-to-player messages. Each class fixes its message type in its constructor and carries a
 * msg body. a has Order -3 and type has Order -2, so both are written before msg. The nested
 * Message classes also serve as the msg bodies of the relayed messages in ClientNotifications.
 */
using Newtonsoft.Json;

namespace NorsaVio.Network.Requests.UserMessages
{
    /// <summary>
    /// A player-to-player message: a is "msg", type names the message, and the server relays it to the other
    /// players as {"cmd":"msg","fid":sender uid,"type":...,"msg":{...}}.
    /// </summary>
    public abstract class UserMessage : APIRequest
    {
        /// <summary>
        /// Order -2 places type right after a.
        /// </summary>
        [JsonProperty(Order = -2)] public readonly string type;

        protected UserMessage(string messageType) : base("msg")
        {
            type = messageType;
        }
    }

    public class CraftState : UserMessage
    {
        /// <summary>
        /// Left null, msg is dropped from the JSON. With MoveMode's msg set to a Message whose mode
        /// is 2, the JSON is {"a":"msg","type":"mmode","msg":{"mode":2}}.
        /// </summary>
        public Message msg;
        public CraftState() : base("crstate") { }

        public class Message
        {
            public int itemid;
            public int level;
            public int done;
        }
    }

    public class MoveMode : UserMessage
    {
        public Message msg;
        public MoveMode() : base("mmode") { }

        public class Message
        {
            public int mode;
        }
    }

    public class ItemColleted : UserMessage
    {
        public Message msg;
        public ItemColleted() : base("coll") { }

        public class Message
        {
            public int itemid;
        }
    }

    public class ChangeMap : UserMessage
    {
        public Message msg;
        public ChangeMap() : base("chmap") { }

        public class Message
        {
            public int map;
        }
    }

    public class PlayerAction : UserMessage
    {
        public Message msg;
        public PlayerAction() : base("upd") { }

        public class Message
        {
            /// <summary>
            /// Null arrays in a Message are left out as well.
            /// </summary>
            public string[] coords;
            public string[] target;
            public int action;
            public int map;
        }
    }
}
