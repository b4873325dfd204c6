/*
 * Represents one remote player. It creates that player's character through the factory and applies
 * session "upd" messages addressed to its uid. Each such message teleports the character to the
 * reported coordinates, sets the reported target and action, and records the map. Dispose
 * unsubscribes from the session and destroys the character.
 */
using System;
using NorsaVio.Helpers;
using NorsaVio.Network;
using NorsaVio.Network.ClientNotifications;
using UnityEngine;
using Zenject;

namespace NorsaVio.Gameplay
{
    public class NetworkPlayerController : IDisposable
    {
        private SessionController _sessionController;
        public CharController _character;
        public string Name { get; private set; }
        public readonly string Uid;

        public bool IsWaiting
        {
            get => _character.IsWaiting;
            set => _character.IsWaiting = value;
        }

        public NetworkPlayerController(string uid, int race, int acclvl, bool male, SessionController sessionController, CharController.Factory characterFactory)
        {
            Uid = uid;
            _sessionController = sessionController;
            
            _character = characterFactory.Create(race, acclvl, male);
            sessionController.MessageReceived += OnMessageReceived;
        }

        private void OnMessageReceived(string message)
        {
            var response = APIResponse.GetResponseObject(message);

            // Only messages with cmd "msg" and a message type of "upd" pass this filter.
            if(response.cmd != "msg" || !APIResponse.GetMessageResponseType(message, out string type) ||  type != "upd")
                return;
            
            var playerAction = APIResponse.GetResponseOfType<PlayerActionMessage>(message);
            var action = (TargetAction)playerAction.msg.action;
            
            // Every remote player parses each update, but only the instance whose Uid matches fid
            // applies it.
            if (response.fid != Uid)
                return;
            _character.IsWaiting = false;
            // Teleporting before SetTarget makes the walk start from the server's reported
            // position.
            _character.Move(playerAction.msg.coords.StringArrayToVector3());
            _character.SetTarget(playerAction.msg.target.StringArrayToVector3(), action);
            Map = playerAction.msg.map;
        }

        public bool Active
        {
            get => _character.gameObject.activeSelf;
            // The label is a separate object, so it is toggled along with the character's own
            // object.
            set
            {
                _character.Active(value);
                _character.gameObject.SetActive(value);
            }
        }
        
        public void SetMoveMode(bool mode)
        {
            _character.Run = mode;
        }
        
        public int Map { get; private set; }

        public void SetMap(int map)
        {
            Map = map;
        }
        
        public void Move(Vector3 pos)
        {
            _character.Move(pos);
        }
        
        public void SetData(string name, string uid)
        {
            Name = name;
            // Remote players always get a name label.
            _character.SetData(name, uid, true);
        }
        public void Dispose()
        {
            _sessionController.MessageReceived -= OnMessageReceived;
            GameObject.Destroy(_character.gameObject);
        }

        /// <summary>
        /// The factory supplies uid, race, account level and male flag. Zenject injects the
        /// remaining constructor parameters, the session and the character factory.
        /// </summary>
        public class Factory : Factory<string, int, int, bool, NetworkPlayerController>
        {}
    }
}
