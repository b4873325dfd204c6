/*
 * Typed forms of relayed player messages: each pairs the common APIResponse fields with the
 * sender's msg body. Each msg starts as an empty Message, so a relay whose msg is missing or null
 * still leaves a non-null body with default values.
 */
using NorsaVio.Network.Requests.UserMessages;

namespace NorsaVio.Network.ClientNotifications
{
    // Relayed player messages, {"cmd":"msg","fid":sender uid,"type":...,"msg":{...}}, with the sender's msg.
    public class ItemCollectedMessage : APIResponse
    {
        public ItemColleted.Message msg = new ItemColleted.Message();
    }

    public class CraftStateMessage : APIResponse
    {
        public CraftState.Message msg = new CraftState.Message();
    }

    public class MoveModeMessage : APIResponse
    {
        public MoveMode.Message msg = new MoveMode.Message();
    }

    public class ChangeMapMessage : APIResponse
    {
        public ChangeMap.Message msg = new ChangeMap.Message();
    }

    public class PlayerActionMessage : APIResponse
    {
        public PlayerAction.Message msg = new PlayerAction.Message();
    }
}
