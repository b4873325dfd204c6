/*
 * Draws the battle as a hex grid of UI cells, with player and obstacle views placed on it, and
 * turns clicks into BattleController calls. Each state update from the controller rebuilds
 * everything in a fixed order: the marker is cleared, the grid is rebuilt, then players and
 * obstacles are placed using the cell positions just created. Clicking an empty cell shows a
 * single step marker, and clicking that marker asks the controller to move there. Clicking a
 * player selects it, and the selection survives updates through the player id.
 */
using System.Collections.Generic;
using NorsaVio.Base;
using NorsaVio.Battle;
using NorsaVio.Network.Responses;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI.Battle
{
    public class UIBattleVisualizer : MonoBehaviour, IBattleVisualizer
    {
        #region Fields
        public UIHexGridCell CellPrefab;
        public RectTransform GridContent;
        public ScrollRect GridScrollRect;

        public Button StepsMarkerPrefab;

        public UIBattlePlayer Player, Enemy;
        public UIBattleObstacle Obstacle;

        /// <summary>
        /// Maps each spawned view to the state entry it shows; cleared and refilled on each update.
        /// </summary>
        private readonly Dictionary<UIBattlePlayer, BattleStateResponse.Player> _players = 
            new Dictionary<UIBattlePlayer, BattleStateResponse.Player>();

        private readonly Dictionary<UIBattleObstacle, BattleStateResponse.Obstacle> _obstacles =
            new Dictionary<UIBattleObstacle, BattleStateResponse.Obstacle>();

        /// <summary>
        /// Grid cells by column and row; players, obstacles and the marker take their positions
        /// from here.
        /// </summary>
        private readonly Dictionary<Vector2Int, UIHexGridCell> _cells =
            new Dictionary<Vector2Int, UIHexGridCell>();

        /// <summary>
        /// At most one step marker exists, because every placement removes the previous one first.
        /// </summary>
        private Button _marker;

        private Vector2Int _selectedCell;

        private IAppLogger _logger;
        private BattleController _battleController;
        #endregion

        #region Constructor
        [Inject]
        private void Construct(IAppLogger logger, BattleController battleController)
        {
            _logger = logger;
            _battleController = battleController;
            // Subscribed once at injection; every state the controller publishes redraws the
            // battle.
            _battleController.UpdateState += UpdateState;
        }
        #endregion

        public void Show(bool state)
        {
            gameObject.SetActive(state);
        }

        #region Private methods
        private void UpdateState(BattleStateResponse state)
        {
            RemoveMarker();

            // Must run before players and obstacles are placed, because they look up their
            // positions in the rebuilt cells.
            BuildField(state.fldx, state.fldy);

            UpdatePlayers(state.unbs);

            UpdateObstacles(state.obsts);
        }

        /// <summary>
        /// Id of the last selected player, kept across updates so the same unit is selected again.
        /// </summary>
        private string _prevSelectedPlayerId;

        private void UpdatePlayers(BattleStateResponse.Player[] players)
        {
            foreach (var player in _players)
            {
                Destroy(player.Key.gameObject);
            }
            _players.Clear();

            UIBattlePlayer selectedPlayer = null;

            foreach (var player in players)
            {
                UIBattlePlayer playerView = null;
                // Side 0 uses the Player prefab; any other side uses the Enemy prefab.
                if (player.sd == 0)
                {
                    playerView = Instantiate(Player, GridContent);
                }
                else
                {
                    playerView = Instantiate(Enemy, GridContent);
                }

                // Init receives true only when freeze is exactly 1.
                playerView.Init(player.freeze == 1);
                var key = new Vector2Int(player.x, player.y);
                if (!_cells.ContainsKey(key))
                    _logger.Log($"No cell at point ${key}");

                (playerView.transform as RectTransform) 
                    .anchoredPosition = _cells[key].Position;

                _players.Add(playerView, player);

                playerView.Clicked += () =>
                {
                    PlayerClicked(playerView);
                };

                // The previously selected id overrides any earlier default. Otherwise the first
                // unit with a nonzero side becomes the default, and later units do not replace it.
                // With units A (side 0), B (side 1) and C (side 1, previously selected), C is
                // selected; without a previous id, B is.
                if (player.id == _prevSelectedPlayerId)
                {
                    selectedPlayer = playerView;
                }

                if (selectedPlayer == null && player.sd != 0)
                {
                    selectedPlayer = playerView;
                }
            }
            // Selecting through PlayerClicked also records the id and informs the controller.
            if (selectedPlayer != null)
            {
                PlayerClicked(selectedPlayer);
            }
        }

        private void UpdateObstacles(BattleStateResponse.Obstacle[] obstacles)
        {
            // A null list keeps the previous obstacles on screen instead of clearing them.
            if (obstacles == null)
                return;

            foreach (var obstacle in _obstacles)
            {
                Destroy(obstacle.Key.gameObject);
            }
            _obstacles.Clear();

            foreach (var obstacle in obstacles)
            {
                var obstacleView = Instantiate(Obstacle, GridContent);
                var point = new Vector2Int(obstacle.x, obstacle.y);
                obstacleView.Position = _cells[point].Position;

                _obstacles.Add(obstacleView, obstacle);

                // point is a new local on each iteration, so each handler reports its own
                // obstacle's cell.
                obstacleView.Clicked += () =>
                {
                    _battleController.ObstacleClicked(point);
                };
            }
        }

        private void PlayerClicked(UIBattlePlayer player)
        {
            _prevSelectedPlayerId = _players[player].id;
            _battleController.SelectPlayer(_players[player]);
        }

        /// <summary>
        /// Lays out an offset hex grid: odd rows shift right by half a cell, and each row after the
        /// first moves up by a third of a cell height. With 100 by 90 cells, row 0 sits at y 0, row
        /// 1 at -90 + 30 = -60 with x starting at 50, and row 2 at -180 + 60 = -120.
        /// </summary>
        private void BuildField(int width, int height)
        {
            foreach (var cell in _cells)
            {
                Destroy(cell.Value.gameObject);
            }
            _cells.Clear();

            // A default Bounds starts at the origin with zero size, so the origin always lies
            // inside the content area.
            Bounds bounds = new Bounds();

            Vector2 cellSize = Vector2.zero;
            float lineOffsetY = 0;
            for (int h = 0; h < height; h++)
            {
                for (int w = 0; w < width; w++)
                {
                    var cell = Instantiate(CellPrefab, GridContent);
                    var point = new Vector2Int(w, h);
                    cell.Init(point);
                    cell.Clicked += OnCellClicked;

                    cellSize = cell.Size;
                    var cellSizeHalf = cellSize / 2;
                    Vector2 cellPosition = new Vector2(cellSize.x * w, cellSize.y * -h);
                    if (h % 2 != 0)
                    {
                        cellPosition.x += cellSizeHalf.x;
                    }
                    cellPosition.y += lineOffsetY;

                    cell.Position = cellPosition;

                    bounds.Encapsulate(new Bounds(cellPosition, cellSize));

                    _cells.Add(point, cell);
                }
                // Uses the size of the last cell created in the row.
                lineOffsetY += cellSize.y / 3;
            }
            // The content size covers every cell, and the scroll is then reset to the top-left
            // corner.
            GridContent.sizeDelta = bounds.size;
            GridScrollRect.GetComponent<ScrollRect>().normalizedPosition = 
                new Vector2(0, 1);
        }


        private void RemoveMarker()
        {
            if (_marker)
            {
                Destroy(_marker.gameObject);
            }
            _marker = null;
        }

        /// <summary>
        /// Clicking any cell first drops the old marker. A cell holding a player or obstacle stops
        /// there, so the marker only appears on free cells.
        /// </summary>
        private void OnCellClicked(Vector2Int point)
        {
            RemoveMarker();
            bool hasObject = false;
            foreach (var player in _players)
            {
                if (player.Value.x == point.x &&
                    player.Value.y == point.y)
                {
                    hasObject = true;
                    break;
                }
            }
            foreach (var obstacle in _obstacles)
            {
                if (obstacle.Value.x == point.x &&
                    obstacle.Value.y == point.y)
                {
                    hasObject = true;
                    break;
                }
            }
            if (hasObject)
                return;

            _marker = Instantiate(StepsMarkerPrefab, GridContent);
            (_marker.transform as RectTransform).anchoredPosition =
                _cells[point].Position;

            // The marker removes itself before asking the controller to move to its cell.
            _marker.onClick.AddListener(() =>
            {
                RemoveMarker();
                _battleController.Move(point);
            });
        }
        #endregion
    }
}
