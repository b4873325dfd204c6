/*
 * Shows a navigation map for the player's current area, places an arrow at the player's position
 * and heading, and lets a double click choose a map point whose scaled chunk coordinates are
 * offered for teleport. ChangeMap loads the map texture by name from the asset bundle loader and
 * switches between terrain-relative placement for index 4 and chunk-grid placement for the rest.
 * Selection and arrow placement share a scale of 10 map pixels per chunk step, and the teleport
 * button appears only when the provider reports no water at the chosen point. Coordinate teleport
 * is offered through TeleportToPanel and raised as TeleportedTo.
 */
using System;
using NorsaVio.Base.AppFSM;
using NorsaVio.Environment.Map.Provider;
using NorsaVio.Gameplay;
using NorsaVio.Helpers;
using NorsaVio.ResourceLoading.AssetsBundle;
using NorsaVio.ResourceLoading.AssetsBundle.Loader;
using NorsaVio.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI
{
    public class MapPanel : MonoBehaviour
    {
        [Inject] private LoaderAssetsBundle _loader;
        
        public RectTransform Arrow;
        public RectTransform Circle;
        public Button CloseButton;
        public Button TeleportButton;
        public MapViewer Map;
        
        public GameObject TeleportToPanel;
        public TMP_InputField TeleportX;
        public TMP_InputField TeleportY;
        public Button TeleportToButton;
        
        [Inject] private readonly LocalPlayerController _player;
        [Inject] private readonly MapProvider _mapProvider;
        [Inject] private readonly ApplicationFSM _applicationFsm;
        [Inject] private readonly GameplayState _gameplayState;

        private Settings _settings;
        private bool _isCastle;
        /// <summary>
        /// Time of the previous click, used to detect a double click.
        /// </summary>
        private float _clickTs;
        private Vector2Int _selectedPoint;
        
        private bool _allowTeleport;

        [Serializable]
        public class Settings
        {
            public Texture2D[] Maps;
            public string[] MapNames;
        }

        [Inject]
        public void Construct(Settings settings)
        {
            _settings = settings;
        }

        private void Start()
        {
            CloseButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_gameplayState); });
            Map.Clicked += OnPointerClick;
            TeleportButton.onClick.AddListener(() => { Teleported?.Invoke(_selectedPoint); });
            TeleportToButton.onClick.AddListener(() =>
                {
                    // Both fields must parse as floats, using the current culture; otherwise
                    // nothing is raised.
                    if (float.TryParse(TeleportX.text, out var x) && float.TryParse(TeleportY.text, out var y))
                    {
                        TeleportedTo?.Invoke(new Vector2(x, y));
                    }
                }
            );
        }

        public void ChangeMap(int map)
        {
            // Index 4 switches to terrain-relative arrow placement and disables point selection;
            // the same index picks the texture name from MapNames.
            _isCastle = map == 4;
            Map.SetTexture(_loader.GetObject<Texture2D>(BundleType.MapNavigation, _settings.MapNames[map]));
        }

        private void OnPointerClick(PointerEventData eventData)
        {
            // A click counts only within 0.3 seconds of the previous one and only while teleport
            // is allowed; the timestamp is updated on every click, so three quick clicks place the
            // pointer twice.
            if (Time.time - _clickTs < 0.3f && _allowTeleport)
            {
                SetPointer(eventData.position);
            }

            _clickTs = Time.time;
        }

        public void AllowTeleport(bool state)
        {
            _allowTeleport = state;
        }
        
        public void AllowTeleportTo(bool state)
        {
            TeleportToPanel.SetActive(state);
        }

        private void SetPointer(Vector3 position)
        {
            if (_isCastle)
            {
                return;
            }

            Circle.gameObject.SetActive(true);
            
            var converted = Vector2.zero;
            var mapRt = Map.Image.rectTransform;
            // A null camera converts the point as for an overlay canvas; if conversion fails the
            // circle has already been shown but nothing else changes.
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(mapRt, position, null, out converted))
                return;

            // The local point is shifted by half the rect size so x and y count from the left and
            // bottom edges when the pivot is centred: a 1000 by 800 rect and local point (-120,
            // 50) give (380, 450). The size is cast before halving, so odd sizes lose half a
            // pixel.
            int x = (int)(converted.x);
            int y = (int)(converted.y);
            if (x < 0)
            {
                x += (int)mapRt.rect.width / 2;
            }
            else
            {
                x += (int) mapRt.rect.width / 2;
            }
            
            if (y > 0)
            {
                y += (int)mapRt.rect.height / 2;
            }
            else
            {
                y += (int)mapRt.rect.height / 2;         
            }
            
            Circle.anchoredPosition = new Vector2(x, y);
            Circle.gameObject.SetActive(true);

            // Dividing by 10 gives chunk steps and the water check multiplies by 5, so (380, 450)
            // selects (38, 45) and checks (190, 225).
            _selectedPoint = new Vector2Int(x / 10, y / 10);
            var mapPoint = new Vector2Int(_selectedPoint.x * 5, _selectedPoint.y * 5);
            TeleportButton.gameObject.SetActive(!_mapProvider.ChunkContainsWater(mapPoint));
        }

        public event Action<Vector2Int> Teleported;
        public event Action<Vector2> TeleportedTo;

        public void Show(bool show)
        {
            if (show)
            {
                // Each opening hides the previous selection and the teleport button until a new
                // point is chosen.
                Circle.gameObject.SetActive(false);
                TeleportButton.gameObject.SetActive(false);

                if (_isCastle)
                {
                    var terrain = _player.Position.GetObject<Terrain>();
                    var mapRect = Map.Image.rectTransform.rect;
                    // The player's offset from the terrain origin divided by the terrain size
                    // gives a fraction: a terrain at x 100 with width 500 and a player at x 350
                    // gives 0.5, placing the arrow at half the map width.
                    var xf = (_player.Position.x - terrain.transform.position.x) / terrain.terrainData.size.x;
                    var yf = (_player.Position.z - terrain.transform.position.z) / terrain.terrainData.size.z;
                    Arrow.anchoredPosition = new Vector2(mapRect.width * xf, mapRect.height * yf);
                }
                else
                {
                    // WorldToChunkPos scaled by 10 matches the 10 pixels per step used by
                    // SetPointer.
                    var playerChunkPos = _mapProvider.Transformation.WorldToChunkPos(_player.Position) * 10;
                    Arrow.anchoredPosition =
                        new Vector2(playerChunkPos.x, playerChunkPos.y);
                }

                // The arrow turns with the player's yaw about the screen axis, with an extra 180
                // degrees about Y.
                Arrow.rotation = Quaternion.Euler(0f, 180f, _player.Rotation.eulerAngles.y);
            }

            gameObject.SetActive(show);
        }
    }
}
