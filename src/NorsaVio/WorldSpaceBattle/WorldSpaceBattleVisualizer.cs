/*
 * Draws a battle in world space from each state update by rebuilding the grid of cells, then the
 * characters, then the obstacles, and turns screen taps into battle-controller calls. Taps are
 * raycast into the scene and checked in a fixed order: obstacle, character, move marker, cell. A
 * tap on a free cell places a marker, and a second tap on that marker sends the move. Characters
 * are recreated on every update, but those seen before start on their old cell and animate to the
 * new one, and the last selected character (or else one with nonzero sd) is selected again. Cells
 * are keyed by grid point so players, obstacles and markers can find their positions.
 */
using NorsaVio.Base;
using NorsaVio.Battle;
using NorsaVio.Gameplay;
using NorsaVio.Network.Responses;
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace NorsaVio.WorldSpaceBattle
{
    public class WorldSpaceBattleVisualizer : MonoBehaviour, IBattleVisualizer
    {
        public WorldBattleCamera BattleCamera;
        public HexCell CellPrefab;
        public CellMarker CellMarker;
        public WorldBattleObstacle Obstacle;
        public Transform Grid;

        private BattleController _battleController;
        private IInputSource _input;
        private CharController.Factory _characterFactory;
        [Inject] private LocalPlayerController _localPlayer;

        /// <summary>
        /// Uid of the last character tapped or reselected; it keeps the selection across updates.
        /// </summary>
        private string _prevSelectedPlayerId;

        /// <summary>
        /// The single pending move marker, if any. Placing a new one, or any state update, removes
        /// it.
        /// </summary>
        private CellMarker _marker;

        private readonly List<WorldBattleObstacle> _obstacles = new List<WorldBattleObstacle>();
        /// <summary>
        /// Maps each spawned character to the server data it was built from; rebuilt on every
        /// update.
        /// </summary>
        private readonly Dictionary<CharController, BattleStateResponse.Player> _players = new Dictionary<CharController, BattleStateResponse.Player>();
        /// <summary>
        /// Grid point to cell. Players, obstacles and markers look up their positions here, so
        /// every point the server sends must lie within fldx by fldy.
        /// </summary>
        private readonly Dictionary<Vector2Int, HexCell> _cells = new Dictionary<Vector2Int, HexCell>();

        [Inject] private readonly AppController _appController;
        [Inject] private readonly VisualEffect.Factory _vfxFactory;

        [Inject]
        public void Construct(BattleController battleController, IInputSource inputSource, CharController.Factory characterFactory)
        {
            _battleController = battleController;
            _battleController.UpdateState += OnUpdateState;

            _input = inputSource;
            _input.ActionTap += OnTap;

            _characterFactory = characterFactory;
        }

        private void OnTap(Vector3 pos)
        {
            // RaycastAll returns every hit along the ray, not only the nearest, so an obstacle, a
            // character and a cell under the same point can all be found.
            var hits = Physics.RaycastAll(BattleCamera.ScreenPointToRay(pos));

            foreach (var hit in hits)
            {
                // An obstacle hit is reported but does not end the tap, so the character check
                // below still runs.
                var obstacle = hit.transform.GetComponent<WorldBattleObstacle>();
                if (obstacle)
                {
                    Debug.Log(obstacle.Point);
                    _battleController.ObstacleClicked(obstacle.Point);
                    break;
                }
            }

            foreach (var hit in hits)
            {
                // A character hit selects that character, and the marker and cell checks still run
                // afterwards.
                var character = hit.transform.GetComponent<CharController>();
                if (character)
                {
                    PlayerClicked(character);
                    break;
                }
            }

            foreach (var hit in hits)
            {
                // Tapping the marker confirms the move to its point and ends the tap before the
                // cell check could place a new marker.
                var marker = hit.transform.GetComponent<CellMarker>();
                if (marker)
                {
                    RemoveMarker();
                    _battleController.Move(marker.Point);
                    return;
                }
            }

            foreach (var hit in hits)
            {
                var cell = hit.transform.GetComponent<HexCell>();
                if (cell)
                {
                    CellClicked(cell);
                    return;
                }
            }
        }

        private void PlayerClicked(CharController character)
        {
            _prevSelectedPlayerId = character.Uid;
            // The character must be one from _players, since its server data is looked up there.
            _battleController.SelectPlayer(_players[character]);
        }

        private void CellClicked(HexCell cell)
        {
            // The old marker is removed first, so a tap on an occupied cell clears it without
            // placing a new one.
            RemoveMarker();

            var skip = false;
            //Check player position
            foreach (var player in _players)
            {
                // A cell holding any player or obstacle gets no marker.
                var pos = new Vector2Int(player.Value.x, player.Value.y);
                if (pos == cell.Point)
                {
                    skip = true;
                    break;
                }
            }

            //Check obstacles position
            foreach (var obstacle in _obstacles)
            {
                if (obstacle.Point == cell.Point)
                {
                    skip = true;
                    break;
                }
            }

            if (skip)
                return;

            _marker = Instantiate(CellMarker, Grid);
            // Uses the cell's world position, unlike obstacles and characters, which copy its
            // local position under Grid.
            _marker.transform.position = _cells[cell.Point].transform.position;
            _marker.Init(cell.Point);
        }

        private void OnUpdateState(BattleStateResponse battleState)
        {
            RemoveMarker();

            // The grid is rebuilt first because UpdatePlayers and UpdateObstacles place objects on
            // cells taken from _cells.
            BuildGrid(battleState.fldx, battleState.fldy);
            UpdatePlayers(battleState.unbs);
            UpdateObstacles(battleState.obsts);
        }

        private void UpdateObstacles(BattleStateResponse.Obstacle[] obstacles)
        {
            // All obstacles are destroyed and recreated from the new state.
            foreach (var obstacle in _obstacles)
            {
                Destroy(obstacle.gameObject);
            }

            _obstacles.Clear();

            foreach (var obstacle in obstacles)
            {
                var obstacleObj = Instantiate(Obstacle, Grid);

                var gridPos = new Vector2Int(obstacle.x, obstacle.y);
                obstacleObj.transform.localPosition = _cells[gridPos].transform.localPosition;
                obstacleObj.Init(gridPos);

                _obstacles.Add(obstacleObj);
            }
        }

        private void UpdatePlayers(BattleStateResponse.Player[] players)
        {
            // Old grid points are saved by Uid before the characters are destroyed, so a returning
            // id can animate from where it stood; the new player ids are matched against these
            // keys. Each Uid must be unique, since Dictionary.Add rejects a repeat.
            var prevTargets = new Dictionary<string, Vector2Int>();
            foreach (var existingPlayer in _players)
            {
                prevTargets.Add(existingPlayer.Key.Uid, new Vector2Int(existingPlayer.Value.x, existingPlayer.Value.y));
                Destroy(existingPlayer.Key.gameObject);
            }

            _players.Clear();

            CharController selectedPlayer = null;
            foreach (var player in players)
            {
                var character = _characterFactory.Create(player.rc, player.acclvl, true);
                character.SetStoppingDistance(0.1f);
                character.SetData(player.nk, player.id, false);

                character.transform.SetParent(Grid);
                // Characters are shown at half scale under Grid.
                character.transform.localScale *= 0.5f;

                // For rc 6 the capsule collider is halved again in its own units, on top of the
                // halved transform scale.
                if (player.rc == 6)
                {
                    var capsule = character.GetComponent<CapsuleCollider>();
                    if (capsule)
                    {
                        capsule.radius *= 0.5f;
                        capsule.height *= 0.5f;
                    }
                }

                if (player.freeze == 1)
                {
                    // A frozen player gets the freeze effect parented at its origin, with the
                    // particle shape set to emit from the character's skinned mesh.
                    var vfx = _vfxFactory.Create("freeze", Vector3.zero, -1);
                    vfx.transform.SetParent(character.transform);
                    vfx.transform.localPosition = Vector3.zero;

                    var shape = vfx.GetComponent<ParticleSystem>().shape;
                    shape.skinnedMeshRenderer = character.GetComponentInChildren<SkinnedMeshRenderer>();
                }

                // The camera follows the local player's character.
                if (player.id == _localPlayer.PlayerData.Uid)
                {
                    BattleCamera.SetTarget(character.transform);
                }

                var pos = new Vector2Int(player.x, player.y);
                // A player seen before starts on its old cell and moves to the new one; a new id
                // appears directly on its cell.
                if (prevTargets.ContainsKey(player.id))
                {
                    //Вручную обновляем позицию, чтобы по ней стартовала анимация в цель указанную выше
                    var prevPos = prevTargets[player.id];
                    character.transform.localPosition = _cells[prevPos].transform.localPosition;
                    character.SetTarget(_cells[pos].transform.position, TargetAction.Move, true);
                }
                else
                {
                    character.transform.localPosition = _cells[pos].transform.localPosition;
                }

                _players.Add(character, player);

                // A match with the previously selected id always wins, because it is assigned
                // without a null check; otherwise the first player with nonzero sd is chosen.
                if (player.id == _prevSelectedPlayerId)
                {
                    selectedPlayer = character;
                }

                if (selectedPlayer == null && player.sd != 0)
                {
                    selectedPlayer = character;
                }
            }

            if (selectedPlayer != null)
            {
                // Selecting again sends SelectPlayer with the fresh server data and refreshes
                // _prevSelectedPlayerId.
                PlayerClicked(selectedPlayer);
            }
        }

        public void BuildGrid(int width, int height)
        {
            foreach (var cell in _cells)
            {
                Destroy(cell.Value.gameObject);
            }

            _cells.Clear();

            // mean sums the local positions of all cells so the grid can be centred afterwards.
            var mean = Vector3.zero;
            var offset = 0f;
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    var cell = Instantiate(CellPrefab, Grid);
                    cell.Init(new Vector2Int(x, y));
                    _cells.Add(cell.Point, cell);

                    // Columns run along x and rows along negative z.
                    cell.transform.localPosition = new Vector3(x, 0, -y);

                    var offsetShift = Vector3.zero;
                    // Odd rows shift by half a cell width so they interleave with even rows.
                    if (y % 2 != 0)
                    {
                        offsetShift.x = cell.Size.x / 2f;
                    }
                    offsetShift.z += offset;

                    cell.transform.localPosition += offsetShift;
                    mean += cell.transform.localPosition;
                }

                // Each row moves 0.125 toward positive z relative to the row before, so row y sits
                // at z = -0.875 y. Example: cell (1, 1) lands at x = 1 + Size.x / 2, z = -0.875.
                offset += 0.125f;
            }

            mean /= width * height;

            // Moving Grid by minus the mean puts the grid's centre at its parent's origin. For
            // example, a 2 by 1 grid with cells at x 0 and 1 has mean 0.5, so Grid moves to x
            // -0.5.
            Grid.transform.localPosition = -mean;
        }

        private void RemoveMarker()
        {
            if (_marker)
            {
                Destroy(_marker.gameObject);
            }
        }

        public void Show(bool state)
        {
            gameObject.SetActive(state);
        }
    }
}
