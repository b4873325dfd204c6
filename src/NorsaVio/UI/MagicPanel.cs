/*
 * Shows one of three spell lists from the last "magic" server reply and sends a request when the
 * player taps an entry. Entries in the magic and battle-magic lists are used as items by id.
 * Magic-book entries go through Cast, which picks the request shape by pid and may first ask the
 * battle view, through events, for a cell, enemy or tactic. A "magic" reply stores the data and
 * shows the magic list, and a "cast" reply is checked against the last pid to raise
 * TurnConfigCast. Every tap that acts also closes the panel by returning the app state machine to
 * its previous state.
 */
using System;
using System.Collections.Generic;
using NorsaVio.Base;
using NorsaVio.Base.AppFSM;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Responses;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI
{
    public class MagicPanel : MonoBehaviour
    {
        public RectTransform Content;
        public Button MagicBookButton;
        public Button BattleMagicButton;
        public Button MagicButton;
        public Button CloseButton;

        public MagicListItem ItemPrefab;

        private SessionController _sessionController;
        private ApplicationFSM _applicationFsm;
        /// <summary>
        /// Null until the first successful "magic" reply; each list button shows nothing before
        /// then.
        /// </summary>
        private MagicResponse _magic;
        private readonly List<MagicListItem> _items = new List<MagicListItem>();
        /// <summary>
        /// Pid of the latest Cast call, checked and cleared by the next "cast" reply.
        /// </summary>
        private string _lastPid;

        private const float Padding = 50;
        private const float Spacing = 20;
        private const float BottomPadding = 700;

        [Inject]
        private void Construct(ApplicationFSM applicationFsm, SessionController sessionController)
        {
            _applicationFsm = applicationFsm;

            CloseButton.onClick.AddListener(Close);

            _sessionController = sessionController;
            // OnMessageReceived sees every session message but acts only on "magic" and "cast"
            // replies.
            _sessionController.MessageReceived += OnMessageReceived;

            MagicBookButton.onClick.AddListener(UpdateMagBook);
            BattleMagicButton.onClick.AddListener(UpdateBattleMagic);
            MagicButton.onClick.AddListener(UpdateMagic);
        }

        private void OnMessageReceived(string message)
        {
            var res = APIResponse.GetResponseObject(message);
            if (res.a == "magic")
            {
                if (res.Success)
                {
                    _magic = APIResponse.GetResponseOfType<MagicResponse>(message);

                    // A new reply always switches the view to the magic list, whichever list was
                    // shown before.
                    UpdateMagic();
                }
            }

            if (res.a == "cast")
            {
                if (res.Success)
                {
                    // These three pids raise TurnConfigCast with (true, true) after a successful
                    // cast; other pids get no extra step.
                    if (_lastPid == "10007")
                    {
                        TurnConfigCast?.Invoke(true, true);
                    }

                    if (_lastPid == "10011")
                    {
                        TurnConfigCast?.Invoke(true, true);
                    }

                    if (_lastPid == "10021")
                    {
                        TurnConfigCast?.Invoke(true, true);
                    }
                }

                // Cleared on every "cast" reply, whether it succeeded or failed.
                _lastPid = null;
            }
        }

        private void ClearItems()
        {
            foreach (var item in _items)
            {
                Destroy(item.gameObject);
            }

            _items.Clear();
        }

        /// <summary>
        /// The callbacks passed through these events send the request once a subscriber supplies
        /// the cell, enemy id or tactic; with no subscriber, no request is sent.
        /// </summary>
        public event Action<Action<Vector2Int>> SelectCellToCast;
        public event Action<Action<string>> SelectEnemyToCast;
        public event Action<Action<int>> SelectTactic;
        public event Action<bool, bool> TurnConfigCast;

        private void Cast(string cid, string pid)
        {
            // Checks run in order, and any unmatched pid falls through to a plain CastRequest
            // carrying only cid. Example: pid 10005 is in TargetEnemySpells, so the enemy id
            // chosen by the subscriber becomes toid.
            if (TargetCellSpells.Contains(pid))
            {
                SelectCellToCast?.Invoke(cell =>
                {
                    var request = new CastToCellRequest
                    {
                        cid = cid,
                        x = cell.x.ToString(),
                        y = cell.y.ToString()
                    };

                    _sessionController.SendMsg(request);
                });
            }
            else if (TargetEnemySpells.Contains(pid))
            {
                SelectEnemyToCast?.Invoke(enemy =>
                {
                    var request = new CastToEnemyRequest
                    {
                        cid = cid,
                        toid = enemy
                    };

                    _sessionController.SendMsg(request);
                });
            }
            else if (pid == "10000")
            {
                var request = new CastRequestPettarget
                {
                    cid = cid
                };
                _sessionController.SendMsg(request);
            }
            else if (pid == "10023") //Frenzy
            {
                SelectTactic?.Invoke(tactic =>
                {
                    var request = new CastRequestTactic
                    {
                        cid = cid,
                        tactic = tactic
                    };
                    _sessionController.SendMsg(request);
                });
            }
            else
            {
                var request = new CastRequest
                {
                    cid = cid
                };
                _sessionController.SendMsg(request);
            }

            // Set even while a selection is still pending, so the later reply can be matched.
            _lastPid = pid;
        }

        private void UseItem(string itemId)
        {
            // The magic and battle-magic lists call this with ability.id instead of using cid and
            // pid.
            var request = new UseItemRequest
            {
                item_id = itemId
            };
            _sessionController.SendMsg(request);
        }

        /// <summary>
        /// Needs a prior "magic" response. Otherwise _magic is null and the list stays empty.
        /// </summary>
        private void UpdateMagic()
        {
            // Rows are cleared first, so with no data the panel ends up empty rather than showing
            // the previous list.
            ClearItems();

            if (_magic?.magic == null)
                return;

            for (var i = 0; i < _magic.magic.Length; i++)
            {
                var ability = _magic.magic[i];

                var item = Instantiate(ItemPrefab, Content);
                // Rows here use the label-only Init, so no count is shown.
                item.Init(ability.name);

                if (ability.canuse > 0)
                {
                    // Each listener captures its own entry. A button appears only when canuse is
                    // above zero; otherwise it is hidden but the row stays.
                    item.CastButton.onClick.AddListener(() =>
                    {
                        UseItem(ability.id);
                        Close();
                    });
                }
                else
                {
                    item.CastButton.gameObject.SetActive(false);
                }

                _items.Add(item);
            }

            ArrangeItems();
        }

        private void UpdateBattleMagic()
        {
            // Same as UpdateMagic but reads bm_book.
            ClearItems();

            if (_magic?.bm_book == null)
                return;

            for (var i = 0; i < _magic.bm_book.Length; i++)
            {
                var ability = _magic.bm_book[i];

                var item = Instantiate(ItemPrefab, Content);
                item.Init(ability.name);

                if (ability.canuse > 0)
                {
                    item.CastButton.onClick.AddListener(() =>
                    {
                        UseItem(ability.id);
                        Close();
                    });
                }
                else
                {
                    item.CastButton.gameObject.SetActive(false);
                }

                _items.Add(item);
            }

            ArrangeItems();
        }

        private void UpdateMagBook()
        {
            ClearItems();

            if (_magic?.mag_book == null)
                return;

            for (var i = 0; i < _magic.mag_book.Length; i++)
            {
                var ability = _magic.mag_book[i];

                var item = Instantiate(ItemPrefab, Content);
                item.Init(ability.name);

                if (ability.canuse > 0)
                {
                    // Magic-book entries cast by cid and pid through Cast instead of using an
                    // item.
                    item.CastButton.onClick.AddListener(() =>
                    {
                        Cast(ability.cid, ability.pid);
                        Close();
                    });
                }
                else
                {
                    item.CastButton.gameObject.SetActive(false);
                }

                _items.Add(item);
            }

            ArrangeItems();
        }

        private void ArrangeItems()
        {
            var y = 0f;

            // Stacks rows downward by each row's height plus Spacing. Content height becomes the
            // total plus BottomPadding; for example, three rows 80 high give 300 + 700 = 1000.
            foreach (var item in _items)
            {
                item.Position = new Vector2(0, -y);
                y += item.Size.y + Spacing;
            }

            Content.sizeDelta = new Vector2(Content.sizeDelta.x, y + BottomPadding);
        }

        private void Close()
        {
            // Returns the app state machine to its previous state.
            _applicationFsm.ChangeState(_applicationFsm.PrevState);
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        /// <summary>
        /// Pids that need a target cell; this list is checked before the enemy list.
        /// </summary>
        private List<string> TargetCellSpells = new List<string>
        {
            "10015", // Яд (Ярость)
            "10004", // Лечилка (Кисунь)
            "10002", // Стена
            "10012", // Ловушка конницы
            "10003", // Газ
            "10014", // Молния
        };

        /// <summary>
        /// Pids that need an enemy id.
        /// </summary>
        private List<string> TargetEnemySpells = new List<string>
        {
            "10018", // Татуха гномов (Ярость)
            "10005", // Мор (Кисунь)
            "10008", // Радужная кровавая WTF
            "10010", // Могучая длань
        };
    }
}
