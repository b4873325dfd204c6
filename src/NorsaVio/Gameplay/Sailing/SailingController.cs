/*
 * Keeps the ships in play: SpawnShip instantiates the ship prefab, places it and subscribes to its
 * Activated callback. TrySwitchVisibility shows only ships within VisibilityDistance of the
 * player, while ShowShips sets all at once. Activation reports become ShipEnterRequest or
 * ShipExitRequest messages sent through SessionController. Ships are only ever added to the list,
 * never removed.
 */
using System;
using System.Collections.Generic;
using NorsaVio.Helpers;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using UnityEngine;

namespace NorsaVio.Gameplay.Sailing
{
    public class SailingController
    {
        [Serializable]
        public class Settings
        {
            public Ship ShipPrefab;
            /// <summary>
            /// World units; the distance check is inclusive, so a ship exactly this far away stays
            /// visible.
            /// </summary>
            public float VisibilityDistance = 80f;
        }

        private readonly Settings _settings;
        private readonly SessionController _sessionController;
        private readonly List<Ship> _ships = new List<Ship>();

        public SailingController(Settings settings, SessionController sessionController)
        {
            _settings = settings;
            _sessionController = sessionController;
        }

        public void SpawnShip(int id, Vector3 position, float angle)
        {
            var ship = UnityEngine.Object.Instantiate(_settings.ShipPrefab);
            ship.Init(id, position, angle);
            // The handler is attached before the ship joins the list, so any activation after
            // spawning reaches the session.
            ship.Activated += OnShipActivated;
            _ships.Add(ship);
        }

        public void TrySwitchVisibility(Vector3 playerPosition)
        {
            foreach (var ship in _ships)
            {
                // Show calls SetActive, so ships out of range are deactivated, not just hidden.
                ship.Show(Vector3.Distance(ship.transform.position, playerPosition) <= _settings.VisibilityDistance);
            }
        }
        
        public void ShowShips(bool state)
        {
            foreach (var ship in _ships)
            {
                ship.Show(state);
            }
        }

        private void OnShipActivated(Ship ship, bool isActive)
        {
            // true means the ship was entered and sends only its id; false sends its id and
            // current world position as a float array.
            if (isActive) //Вход на корабль
            {
                _sessionController.SendMsg(new ShipEnterRequest
                {
                    shid = ship.Id
                });
                return;
            }
                
            //Выход с корабля
            _sessionController.SendMsg(new ShipExitRequest
            {
                shid = ship.Id,
                pos = ship.transform.position.ToFloatArray()
            });
        }
    }
}
