/*
 * Requests sent to the server. Each class fixes its action name through the base constructor, and
 * its public fields become JSON members after a. Null strings and arrays are left out by
 * APIRequest's serializer settings, while int and float fields are always sent, as 0 when unset.
 * Some classes share an action: BagRequest and BagTypeRequest both send "bag", and every
 * CastRequest subclass sends "cast" plus its own field. ShouldRequestList is a player message
 * whose a is "msg".
 */
using NorsaVio.Network.Requests.UserMessages;

namespace NorsaVio.Network.Requests
{
    // Each request's action name a is the one its reply check reads (e.g. AuthRequest -> "auth").
    public class AuthRequest : APIRequest
    {
        public string login;
        public string pwd;
        public string digpwd;
        public string client;
        public string version;
        public AuthRequest() : base("auth") { }
    }

    public class SetRoomRequest : APIRequest
    {
        public SetRoomRequest() : base("room") { }
    }

    public class BattleStatusRequest : APIRequest
    {
        public string bid;
        public BattleStatusRequest() : base("status_battle") { }
    }

    public class LogoutRequest : APIRequest
    {
        public LogoutRequest() : base("logout") { }
    }

    public class ExitRequest : APIRequest
    {
        public string town;
        public ExitRequest() : base("exit") { }
    }

    public class AttackRequest : APIRequest
    {
        public string tid;
        public AttackRequest() : base("attack") { }
    }

    public class MagicRequest : APIRequest
    {
        public MagicRequest() : base("magic") { }
    }

    public class ScanRequest : APIRequest
    {
        public float[] pos;
        public float dir;
        /// <summary>
        /// Always serialized, so an unset id goes out as 0.
        /// </summary>
        public int id;
        public ScanRequest() : base("scan") { }
    }

    public class MapRequest : APIRequest
    {
        public int id;
        public float[] pos;
        public MapRequest() : base("map") { }
    }

    public class ListRequest : APIRequest
    {
        public ListRequest() : base("list") { }
    }

    /// <summary>
    /// Player message "reqlst": every other player asks the server for the list again.
    /// </summary>
    public class ShouldRequestList : UserMessage
    {
        public ShouldRequestList() : base("reqlst") { }
    }

    public class StartRobberyRequest : APIRequest
    {
        public StartRobberyRequest() : base("robbery") { }
    }

    public class PingRequest : APIRequest
    {
        public PingRequest() : base("ping") { }
    }

    public class HealRequest : APIRequest
    {
        public HealRequest() : base("heal") { }
    }

    public class GetItemRequest : APIRequest
    {
        public float[] pos;
        public int id;
        public GetItemRequest() : base("get") { }
    }

    public class StartCraftRequest : APIRequest
    {
        public float[] pos;
        public int id;
        public StartCraftRequest() : base("start_craft") { }
    }

    public class ShipEnterRequest : APIRequest
    {
        /// <summary>
        /// Sent as 0 when unset, like every int field here.
        /// </summary>
        public int shid;
        public ShipEnterRequest() : base("ship_in") { }
    }

    public class ShipExitRequest : APIRequest
    {
        public int shid;
        public float[] pos;
        public ShipExitRequest() : base("ship_out") { }
    }

    public class AtEnterRequest : APIRequest
    {
        public AtEnterRequest() : base("at_in") { }
    }

    public class AtReplyRequest : APIRequest
    {
        public string idx;
        public AtReplyRequest() : base("at_reply") { }
    }

    public class AtExitRequest : APIRequest
    {
        public AtExitRequest() : base("at_out") { }
    }

    public class PlayerInfoRequest : APIRequest
    {
        public string type;
        public string person_id;
        public PlayerInfoRequest() : base("about") { }
    }

    public class BagRequest : APIRequest
    {
        public BagRequest() : base("bag") { }
    }

    /// <summary>
    /// Same action as BagRequest; with type left null, {"a":"bag"} is sent, the same as BagRequest.
    /// </summary>
    public class BagTypeRequest : APIRequest
    {
        public string type;
        public BagTypeRequest() : base("bag") { }
    }

    public class BagWearRequest : APIRequest
    {
        public string item_id;
        public BagWearRequest() : base("wear") { }
    }

    public class BagWearLeftRequest : APIRequest
    {
        public string item_id;
        public BagWearLeftRequest() : base("wear_left") { }
    }

    public class BagTakeOffRequest : APIRequest
    {
        public string item_id;
        public BagTakeOffRequest() : base("take_off") { }
    }

    public class UseItemRequest : APIRequest
    {
        public string item_id;
        public UseItemRequest() : base("use_item") { }
    }

    /// <summary>
    /// Subclasses keep the "cast" action and add one field each, except CastRequestPettarget, which
    /// adds none and serializes like this class.
    /// </summary>
    public class CastRequest : APIRequest
    {
        public string cid;
        public CastRequest() : base("cast") { }
    }

    public class CastRequestPettarget : CastRequest
    {
    }

    public class CastRequestTactic : CastRequest
    {
        /// <summary>
        /// Sent as 0 when unset.
        /// </summary>
        public int tactic;
    }

    public class CastRequestTeleport : CastRequest
    {
        public string town;
    }

    public class CastToCellRequest : CastRequest
    {
        /// <summary>
        /// Cell coordinates are strings here, as in MoveRequest.
        /// </summary>
        public string x;
        public string y;
    }

    public class CastToEnemyRequest : CastRequest
    {
        public string toid;
    }

    /// <summary>
    /// One battle turn: at (hit) and bl (block) cells "1".."5" per side 0/1 and slot 0/1, set by name.
    /// </summary>
    public class TurnRequest : APIRequest
    {
        /// <summary>
        /// Only the cells that are set are sent: with at00 "3" and bl10 "1" set, the other six cell
        /// members are omitted. The a member is written first.
        /// </summary>
        public string bid;
        public string enemy;
        public string at00;
        public string at01;
        public string at10;
        public string at11;
        public string bl00;
        public string bl01;
        public string bl10;
        public string bl11;
        public TurnRequest() : base("turn") { }
    }

    public class MoveRequest : APIRequest
    {
        public string bid;
        public string x;
        public string y;
        public MoveRequest() : base("move") { }
    }

    public class CapitulateRequest : APIRequest
    {
        public string bid;
        public CapitulateRequest() : base("capitulate") { }
    }
}
