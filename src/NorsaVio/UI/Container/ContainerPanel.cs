/*
 * Shows the contents of a container. On a successful "get" reply whose type starts with "s", it
 * destroys the previous rows, switches to the container state and stacks one row per entry from
 * the top; pictures arrive afterwards. Other replies are ignored. The close button returns to the
 * previous application state.
 */
using System.Collections.Generic;
using NorsaVio.Base.AppFSM;
using NorsaVio.Network;
using NorsaVio.Network.Responses;
using NorsaVio.Services;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI.Container
{
    public class ContainerPanel : MonoBehaviour
    {
        public ContainerItem ItemPrefab;
        public RectTransform ItemsContent;
        public Button CloseButton;

        private readonly List<ContainerItem> _items = new List<ContainerItem>();
        private ApplicationFSM _applicationFsm;
        private const float Padding = 50f;
        private const float ItemSpacing = 20f;

        [Inject] private readonly UIContainerState _containerState;
        [Inject] private readonly IResourceProvider _resourceProvider;
        [Inject] private readonly IGifProvider _gifProvider;

        [Inject]
        public void Construct(ApplicationFSM applicationFsm, SessionController sessionController)
        {
            _applicationFsm = applicationFsm;
            sessionController.MessageReceived += OnMessageReceived;
            
            CloseButton.onClick.AddListener(() => applicationFsm.ChangeState(applicationFsm.PrevState));
        }

        private void OnMessageReceived(string message)
        {
            var response = APIResponse.GetResponseObject(message);

            if (response.a == "get" && response.Success)
            {
                var getItemResponse = APIResponse.GetResponseOfType<GetItemResponse>(message);
                // Replies of other types keep the current rows untouched.
                if (getItemResponse.type.StartsWith("s"))
                {
                    foreach (var containerItem in _items)
                    {
                        Destroy(containerItem.gameObject);
                    }
                    _items.Clear();
                    
                    // The state change happens before the empty check, so an empty container still
                    // opens, with no rows and the content height left as it was.
                    _applicationFsm.ChangeState(_containerState);

                    if (getItemResponse.items == null || getItemResponse.items.Length == 0)
                    {
                        return;
                    }
                    
                    // Rows start one Padding below the top with a Padding between them. For
                    // example, two rows 100 tall sit at -50 and -200, and the height becomes
                    // 50+150+150+50 = 400.
                    var offset = Padding;
                    
                    foreach (var item in getItemResponse.items)
                    {
                        var itemObj = Instantiate(ItemPrefab, ItemsContent);
                        
                        // An entry with money shows "Money", its amount and a local gold icon. Any
                        // other entry shows its name and count, and its picture loads remotely.
                        if (item.money > 0)
                        {
                            itemObj.Init("Money", item.money.ToString());
                            itemObj.Picture.texture = Resources.Load<Texture2D>("icon_gold");
                        }
                        else
                        {
                            itemObj.Init(item.name, item.cnt.ToString());
                            _resourceProvider.GetResource(item.pic, (bytes) =>
                            {
                                // The row is gone once a newer reply has destroyed it.
                                _gifProvider.BuildGif(bytes, (texture) => { if (itemObj) { itemObj.Picture.texture = texture; } });
                            });
                        }
						
                        itemObj.Position = new Vector2(0, -offset);
			
                        _items.Add(itemObj);

                        offset += itemObj.Size.y + Padding;
                    }

                    // Adds a trailing Padding below the last row.
                    offset += Padding;
                    ItemsContent.sizeDelta = new Vector2(ItemsContent.sizeDelta.x, offset);
                }
            }
        }
        
        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
