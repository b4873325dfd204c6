/*
 * Shows the player's bag: a type filter, health and mana, carried items, worn items and a list of
 * collected items, plus an info area with action buttons for the selected item. All content
 * arrives through the session's message event. A successful "bag" reply clears every row and
 * rebuilds the lists, and the collected-items part is read from the raw JSON. Clicking a row
 * stores its id in _selectedItemId and shows the buttons that fit its type. Each button sends a
 * request with that id and then asks for the current type again. Pictures load asynchronously, so
 * their callbacks check an update counter, the selected id or whether the row still exists before
 * touching the UI.
 */
using System;
using System.Collections;
using UnityEngine;
using NorsaVio.Network;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using NorsaVio.Base;
using NorsaVio.Base.AppFSM;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Responses;
using NorsaVio.Services;
using NorsaVio.UI.Bag;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine.Serialization;
using Zenject;

namespace NorsaVio.UI.Chat
{
    public class BagPanel : MonoBehaviour
    {
        public TMP_Text PlayerInfoLabel;
        public TMP_Dropdown TypeDropdown;
        public BagItem BagItem;
        public RectTransform BagItemsContent;
        public RawImage ItemPicture;
        public TMP_Text ItemDescription;
        public RectTransform WearContainer;
        public BagWearItem WearItem;
        public Button UseItemButton;
        public Button WearButton;
        public Button TakeOffButton;
        public Button WearLeftHandButton;
        public Button CloseBagButton;
        public Button CollectedItemsButton;
        public Button CollectedItemsCloseButton;
        public GameObject MainContentPanel;
        public GameObject CollectedItemsPanel;
        public RectTransform CollectedItemsContent;
        public BagCollectedItem CollectedItem;
        
        private SessionController _sessionController;
        /// <summary>
        /// Carried-item rows keyed by item id. Add throws on a repeated key, so item ids within one
        /// reply must be distinct.
        /// </summary>
        private readonly Dictionary<int, BagItem> _items = new Dictionary<int, BagItem>();
        /// <summary>
        /// Worn-item rows keyed by id. They are added from picture callbacks, so this can still be
        /// filling after UpdateBag has returned.
        /// </summary>
        private readonly Dictionary<int, BagWearItem> _wearItems = new Dictionary<int, BagWearItem>();
        /// <summary>
        /// Collected rows in creation order, which is the order PlaceCollectedItems stacks them in.
        /// </summary>
        private readonly List<BagCollectedItem> _collectedItems = new List<BagCollectedItem>();
        private const float ItemPictureScale = 2f;
        /// <summary>
        /// Dropdown index of the current type filter. It is kept across bag updates and written
        /// back into the dropdown on each one.
        /// </summary>
        private int _selectedType;
        /// <summary>
        /// Id of the last clicked carried or worn row; every action button sends it. ClearItemInfo
        /// hides the buttons on each bag update, and only the two click handlers show them again.
        /// </summary>
        private int _selectedItemId;
        /// <summary>
        /// Counts bag updates. Each UpdateBag takes the next value, and wear picture callbacks
        /// compare their captured value against it.
        /// </summary>
        private int _bagUpdates;
        /// <summary>
        /// Item types for which ItemClicked shows the Wear button.
        /// </summary>
        private readonly List<int> _wearableTypes = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 14, 17, 24, 25 };
        private const float Spacing = 10f;
        private const float CollectedItemsSpacing = 30f;

        [Inject] private readonly AsyncProvider _asyncProvider;
        [Inject] private readonly IGifProvider _gifProvider;
        [Inject] private readonly IResourceProvider _resourceProvider;
        [Inject] private readonly Settings _settings;
        [Inject] private readonly ApplicationFSM _applicationFsm;

        [Inject] private readonly IAppLogger _logger;

        /// <summary>
        /// Subscribes to session messages and wires every button once. Messages arriving before
        /// this runs are not seen by the panel.
        /// </summary>
        [Inject]
        public void Construct(SessionController sessionController)
        {
            _sessionController = sessionController;
            _sessionController.MessageReceived += MessageReceived;
            
            CloseBagButton.onClick.AddListener(() => { _applicationFsm.ChangeState(_applicationFsm.PrevState); });

            //Wear item
            WearButton.onClick.AddListener(delegate
            {
                // Each action handler sends its request with the selected id and then calls
                // TypeSelected with the current filter, which sends a BagTypeRequest for that
                // type.
                var bagWearRequest = new BagWearRequest()
                {
                    item_id = _selectedItemId.ToString()
                };

                _sessionController.SendMsg(bagWearRequest);
                TypeSelected(_selectedType);
            });
            
            //Wear left hand
            WearLeftHandButton.onClick.AddListener(delegate
            {
                var bagWearLeftRequest = new BagWearLeftRequest()
                {
                    item_id = _selectedItemId.ToString()
                };

                _sessionController.SendMsg(bagWearLeftRequest);
                TypeSelected(_selectedType);
            });

            //Take off
            TakeOffButton.onClick.AddListener(delegate
            {
                var bagTakeOffRequest = new BagTakeOffRequest()
                {
                    item_id = _selectedItemId.ToString()
                };

                _sessionController.SendMsg(bagTakeOffRequest);
                TypeSelected(_selectedType);
            });

            //Use item
            UseItemButton.onClick.AddListener(delegate
            {
                var request = new UseItemRequest
                {
                    item_id = _selectedItemId.ToString()
                };

                _sessionController.SendMsg(request);
                TypeSelected(_selectedType);
            });

            
            // Switching between the two panels only toggles which one is active; no rows are
            // rebuilt.
            CollectedItemsButton.onClick.AddListener(() =>
            {
                ShowCollectedItemsPanel(true);
            });
            CollectedItemsCloseButton.onClick.AddListener(() =>
            {
                ShowCollectedItemsPanel(false);
            });
        }

        /// <summary>
        /// Sets the two panels to opposite states, so exactly one of them is active.
        /// </summary>
        private void ShowCollectedItemsPanel(bool show)
        {
            MainContentPanel.SetActive(!show);
            CollectedItemsPanel.SetActive(show);
        }

        /// <summary>
        /// Only successful "bag" replies are handled. UpdateBag must run before UpdateCollected,
        /// because the ClearBag inside it also destroys collected rows and would wipe the ones just
        /// built.
        /// </summary>
        private void MessageReceived(string message)
        {
            var response = APIResponse.GetResponseObject(message);
            if (response.a == "bag" && response.Success)
            {
                var bagResponse = APIResponse.GetResponseOfType<BagResponse>(message);
                UpdateBag(bagResponse);
                
                // Collected items are read from the raw JSON's "bag" object rather than from the
                // typed BagResponse.
                var fullResponse = JObject.Parse(message);
                var collectedItems = fullResponse["bag"] as JObject;
                UpdateCollected(collectedItems);
            }
        }

        /// <summary>
        /// The dropdown listener is removed first, so the dropdown changes made during the rebuild
        /// do not call TypeSelected. The panel always returns to the main view.
        /// </summary>
        private void ClearBag()
        {
            TypeDropdown.onValueChanged.RemoveListener(TypeSelected);
            ClearItemInfo();
            TypeDropdown.ClearOptions();

            foreach (var bagItem in _items)
            {
                Destroy(bagItem.Value.gameObject);
            }

            _items.Clear();

            foreach (var bagItem in _wearItems)
            {
                Destroy(bagItem.Value.gameObject);
            }

            _wearItems.Clear();
            
            foreach (var collectedItem in _collectedItems)
            {
                Destroy(collectedItem.gameObject);
            }
            
            _collectedItems.Clear();
            
            ShowCollectedItemsPanel(false);
        }

        private void UpdateBag(BagResponse response)
        {
            ClearBag();
            // This is the update number that the wear callbacks below capture.
            var update = ++_bagUpdates;

            //Types
            TypeDropdown.AddOptions(response.types.ToList());
            // The value is set while no listener is attached, so a bag reply restores the filter
            // without sending another BagTypeRequest.
            TypeDropdown.value = _selectedType;
            TypeDropdown.onValueChanged.AddListener(TypeSelected);

            //Info
            PlayerInfoLabel.text = $"<color=red>Здоровье: </color>{response.hp}\n<color=blue>Мана: </color>{response.mana}";

            //Items
            if (response.items != null && response.items.Length > 0)
            {
                // Rows are created at default positions; PlaceItems stacks them after the frame
                // ends.
                foreach (var item in response.items)
                {
                    var bagItem = Instantiate(BagItem, BagItemsContent);
                    bagItem.Init(item.id, item.type, item.name, item.pic, item.desc, item.dhand);
                    _items.Add(item.id, bagItem);
                    bagItem.Clicked += ItemClicked;
                }
            }

            //Wear
            if (response.wear != null && response.wear.Length > 0)
            {
                foreach (var wear in response.wear)
                {
                    // A worn row is created only inside the picture callback, so it appears once
                    // its picture is built. It is placed from wear.pos rather than by PlaceItems.
                    _resourceProvider.GetResource(wear.pic, (bytes) =>
                    {
                        _gifProvider.BuildGif(bytes, (texture) =>
                        {
                            // A picture that arrives after a newer bag update, or for an id already
                            // present, is skipped.
                            if (update != _bagUpdates || _wearItems.ContainsKey(wear.id))
                            {
                                // For example, if update 3 is still loading when update 4 starts,
                                // update is 3 and _bagUpdates is 4, so the picture is dropped. The
                                // ContainsKey check also keeps Add from throwing on a repeated id.
                                return;
                            }
                            
                            var bagItem = Instantiate(WearItem, WearContainer);
                            bagItem.Init(wear.id, wear.type, wear.name, wear.desc, texture, wear.pos.w, wear.pos.h, wear.pos.x, wear.pos.y, wear.pos.z);
                            bagItem.Clicked += WearItemClicked;
                            _wearItems.Add(wear.id, bagItem);
                        });
                    });
                }
            }

            // The layout pass covers only carried items.
            _asyncProvider.StartAsync(PlaceItems());
        }
        
        /// <summary>
        /// Handles each property of the "bag" object. An array value is read as count, name and
        /// picture URL and gets a custom row whose picture loads later. Any other value is passed
        /// with its key and the Settings table to Init.
        /// </summary>
        private void UpdateCollected(JObject collectedItems)
        {
            foreach (var pair in collectedItems)
            {
                if (pair.Value is JArray arr)
                {
                    try
                    {
                        // All three values are read before Instantiate, so an array that is too
                        // short throws before any row exists. The catch then logs and moves on to
                        // the next property.
                        var count = arr[0].ToString();
                        var name = arr[1].ToString();
                        var picUrl = arr[2].ToString();
                        
                        var itemObj = Instantiate(CollectedItem, CollectedItemsContent);
                        itemObj.InitCustomItem(name, count);
                        // A local placeholder is shown until the remote picture is built.
                        itemObj.Picture.texture = Resources.Load<Texture2D>("unknown_item");
                        _collectedItems.Add(itemObj);
                        
                        _resourceProvider.GetResource(picUrl, (bytes) =>
                        {
                            _gifProvider.BuildGif(bytes, (texture) =>
                            {
                                // The row is gone once a newer bag update has cleared it.
                                if (itemObj)
                                {
                                    itemObj.Picture.texture = texture;
                                }
                            });
                        });
                    }
                    catch
                    {
                        _logger.Log("Can't create item.");
                    }
                }
                else
                {
                    // Non-array values give a row built from the property name and the value's
                    // text.
                    var itemObj = Instantiate(CollectedItem, CollectedItemsContent);
                    itemObj.Init(pair.Key, pair.Value.ToString(), _settings);
                    _collectedItems.Add(itemObj);
                }
            }
            
            // Collected rows are stacked after the frame ends, as with carried items.
            _asyncProvider.StartAsync(PlaceCollectedItems());
        }

        /// <summary>
        /// Empties the info area and hides all four action buttons, so no action is possible until
        /// a row is clicked again.
        /// </summary>
        private void ClearItemInfo()
        {
            ItemPicture.gameObject.SetActive(false);
            ItemDescription.text = string.Empty;
            
            UseItemButton.gameObject.SetActive(false);
            WearButton.gameObject.SetActive(false);
            WearLeftHandButton.gameObject.SetActive(false);
            TakeOffButton.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// A worn row already holds its built texture, so the picture is shown at once. Only Take
        /// Off is offered, plus Use for type 12.
        /// </summary>
        private void WearItemClicked(int id)
        {
            _selectedItemId = id;
            var wearItem = _wearItems[id];
            
            ItemDescription.text = wearItem.Description;
            ItemPicture.texture = wearItem.Picture;
            // The picture is shown at twice its texture size; for example, a 40×60 texture becomes
            // 80×120.
            var picSize = new Vector2(wearItem.Picture.width, wearItem.Picture.height);
            (ItemPicture.transform as RectTransform).sizeDelta = picSize * ItemPictureScale;
            ItemPicture.gameObject.SetActive(true);
            
            UseItemButton.gameObject.SetActive(wearItem.Type == 12);
            WearLeftHandButton.gameObject.SetActive(false);
            WearButton.gameObject.SetActive(false);
            TakeOffButton.gameObject.SetActive(true);
        }

        /// <summary>
        /// The description updates at once, but the picture loads asynchronously. Until it arrives,
        /// any previously shown picture stays visible.
        /// </summary>
        private void ItemClicked(int id)
        {
            _selectedItemId = id;
            var bagItem = _items[id];

            ItemDescription.text = bagItem.Description;
            
            _resourceProvider.GetResource(bagItem.PictureUrl, (bytes) =>
            {
                _gifProvider.BuildGif(bytes, (texture) =>
                {
                    // A picture that arrives after another item was picked is dropped.
                    if (_selectedItemId != id)
                    {
                        return;
                    }

                    var picSize = new Vector2(texture.width, texture.height);
                    (ItemPicture.transform as RectTransform).sizeDelta = picSize * ItemPictureScale;
                    ItemPicture.texture = texture;
                    ItemPicture.gameObject.SetActive(true);
                });
            });

            // Use appears for type 12, as in WearItemClicked. Wear Left Hand appears for types 7
            // and 17 only when the item is not double-handed.
            UseItemButton.gameObject.SetActive(bagItem.Type == 12);
            WearLeftHandButton.gameObject.SetActive((bagItem.Type == 7 || bagItem.Type == 17) && !bagItem.DoubleHanded);

            WearButton.gameObject.SetActive(_wearableTypes.Contains(bagItem.Type));

            TakeOffButton.gameObject.SetActive(false);
        }
        
        /// <summary>
        /// Called by the dropdown and after every action. It stores the filter and asks the session
        /// for that type.
        /// </summary>
        private void TypeSelected(int type)
        {
            _selectedType = type;

            var bagTypeRequest = new BagTypeRequest()
            {
                type = type.ToString()
            };

            _sessionController.SendMsg(bagTypeRequest);
        }
        
        /// <summary>
        /// When shown, it requests the whole bag and then the stored type filter. Hiding sends
        /// nothing.
        /// </summary>
        public void Show(bool show)
        {
            gameObject.SetActive(show);

            if (show)
            {
                var bagRequest = new BagRequest();
                _sessionController.SendMsg(bagRequest);
                TypeSelected(_selectedType);
            }
        }

        /// <summary>
        /// Waits for the end of the frame, then stacks rows downward, each below the previous
        /// height plus Spacing. For example, with heights 80 and 60, the rows sit at 0 and -90 and
        /// the content height is 80+10+60+10 = 160.
        /// </summary>
        private IEnumerator PlaceItems()
        {
            yield return new WaitForEndOfFrame();

            var offset = 0f;

            foreach (var item in _items.Values)
            {
                item.SetVerticalOffset(-offset);
                item.Refresh();
                offset += item.ItemHeight + Spacing;
            }

            // The content height includes the trailing spacing, so the scroll area covers the last
            // row.
            BagItemsContent.sizeDelta = new Vector2(BagItemsContent.sizeDelta.x, offset);
        }
        
        /// <summary>
        /// Same stacking as PlaceItems, with 30 units between collected rows.
        /// </summary>
        private IEnumerator PlaceCollectedItems()
        {
            yield return new WaitForEndOfFrame();

            var offset = 0f;

            foreach (var item in _collectedItems)
            {
                item.SetVerticalOffset(-offset);
                item.Refresh();
                offset += item.ItemHeight + CollectedItemsSpacing;
            }

            CollectedItemsContent.sizeDelta = new Vector2(CollectedItemsContent.sizeDelta.x, offset);
        }

        /// <summary>
        /// A serializable table of collected-item types with a name and picture for each, handed to
        /// BagCollectedItem.Init.
        /// </summary>
        [Serializable]
        public class Settings
        {
            [Serializable]
            public class CollectedItem
            {
                public string Type;
                public string Name;
                public Texture2D Picture;
            }

            public CollectedItem[] Items;

            /// <summary>
            /// Returns the first entry whose Type matches. With no match it falls back to Items[0],
            /// so the table needs at least one entry.
            /// </summary>
            public CollectedItem GetItemByType(string type)
            {
                foreach (var item in Items)
                {
                    if (item.Type == type)
                    {
                        return item;
                    }
                }

                return Items[0];
            }
        }
    }
}
