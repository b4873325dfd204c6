/*
 * Shows the player's abilities or knight skills from the last "magic" server reply as a scrolling
 * list, and turns a tap on an entry into a cast request. Session messages drive it: a "magic"
 * reply stores the data and redraws the ability list, while a "cast" reply is matched against the
 * pid remembered from the last cast to raise TurnConfigCast or reload the scene. Cast picks the
 * request shape by pid. Where a cell, enemy or tactic is needed, it asks the battle view for one
 * through events, and a teleport pid opens a town dialog first. Both list views share ClearItems
 * and ArrangeItems, and every cast closes the panel by returning the app state machine to its
 * previous state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NorsaVio.UI.MessageDialog;
using NorsaVio.Base;
using NorsaVio.Base.AppFSM;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Responses;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI
{
    public class AbilsPanel : MonoBehaviour
    {
        public RectTransform Content;
        public Button AbilsButton;
        public Button KnightButton;
        public Button CloseButton;

        public MagicListItem ItemPrefab;

        private SessionController _sessionController;
        private ApplicationFSM _applicationFsm;
        /// <summary>
        /// Last parsed "magic" reply. It stays null until one arrives, so both list buttons show
        /// nothing before then.
        /// </summary>
        private MagicResponse _magic;
        private readonly List<MagicListItem> _items = new List<MagicListItem>();
        /// <summary>
        /// Pid of the most recent cast attempt. The next "cast" reply reads it and then clears it;
        /// the teleport dialog's cancel button also clears it.
        /// </summary>
        private string _lastPid;

        [Inject] private readonly MessagePanel.Factory _messageFactory;
        [Inject] private readonly AppController _appController;
        [Inject] private readonly ApplicationFSM _appFsm;
        [Inject] private readonly PausedState _pausedState;

        private const float Padding = 50;
        private const float Spacing = 20;
        /// <summary>
        /// Extra height added below the last row when sizing Content, in Content's units.
        /// </summary>
        private const float BottomPadding = 700;

        [Inject]
        private void Construct(ApplicationFSM applicationFsm, SessionController sessionController)
        {
            _applicationFsm = applicationFsm;

            CloseButton.onClick.AddListener(Close);

            _sessionController = sessionController;
            // Every session message passes through OnMessageReceived, which filters on the reply's
            // a field.
            _sessionController.MessageReceived += OnMessageReceived;

            AbilsButton.onClick.AddListener(UpdateAbils);
            KnightButton.onClick.AddListener(UpdateKnight);
        }

        private void OnMessageReceived(string message)
        {
            // The message is parsed once generically to read a and the success flag, and parsed
            // again as MagicResponse only for a successful "magic" reply.
            var res = APIResponse.GetResponseObject(message);
            if (res.a == "magic")
            {
                if (res.Success)
                {
                    _magic = APIResponse.GetResponseOfType<MagicResponse>(message);
                    
                    // A new magic reply always redraws the ability list, replacing whichever view
                    // (abilities or knight) was shown.
                    UpdateAbils();
                }
            }

            if (res.a == "cast")
            {
                if (res.Success)
                {
                    // Each of these three pids raises TurnConfigCast with (true, true) after a
                    // successful cast.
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

                    // For these two pids, a successful cast reloads the active scene by its build
                    // index.
                    if (_lastPid == "10027" || _lastPid == "100240802")
                    {
                        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                    }
                }

                // Cleared on every "cast" reply, successful or not, so a later reply is never
                // matched to an old pid.
                _lastPid = null;
            }
        }

        private void ClearItems()
        {
            // Destroys every row from the last redraw and empties the list, so ArrangeItems lays
            // out only the new rows.
            foreach (var item in _items)
            {
                Destroy(item.gameObject);
            }

            _items.Clear();
        }

        /// <summary>
        /// Each of these three events hands subscribers a callback. The request is sent only when a
        /// subscriber calls it with the chosen cell, enemy id or tactic; with no subscriber,
        /// nothing is sent.
        /// </summary>
        public event Action<Action<Vector2Int>> SelectCellToCast;
        public event Action<Action<string>> SelectEnemyToCast;
        public event Action<Action<int>> SelectTactic;
        public event Action<bool, bool> TurnConfigCast;

        private void Cast(string cid, string pid)
        {
            // Branches are tested in order, and a pid that matches none of them falls through to a
            // plain CastRequest carrying only cid. Example: pid 10014 is in TargetCellSpells, so
            // the player first picks a cell, and cell (3, 5) sends x "3" and y "5" as strings.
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
            else if (pid == "10027" || pid == "100240802")
            {
                // Nothing is sent here for these pids; the request comes from the town dialog.
                ShowTownSelector(cid);
            }
            else
            {
                var request = new CastRequest
                {
                    cid = cid
                };
                _sessionController.SendMsg(request);
            }

            // Recorded even while the request still waits on a selection callback or the town
            // dialog, so the later reply can be matched.
            _lastPid = pid;
        }

        private void ShowTownSelector(string cid)
        {
            // Declared before Create so the cancel callback can capture it and close its own
            // dialog.
            MessagePanel message = null;
            message = _messageFactory.Create("Телепорт", new[]
            {
                new MessageDialogButton.MessageButtonConfig(
                    "Ковчег",
                    () =>
                    {
                        // Each town button sends a teleport request with the same cid and a town
                        // number as a string, "1" to "3".
                        var request = new CastRequestTeleport
                        {
                            cid = cid,
                            town = "1"
                        };
                        _sessionController.SendMsg(request);
                    }),
                new MessageDialogButton.MessageButtonConfig(
                    "Среднеморье",
                    () =>
                    {
                        var request = new CastRequestTeleport
                        {
                            cid = cid,
                            town = "2"
                        };
                        _sessionController.SendMsg(request);
                    }),
                new MessageDialogButton.MessageButtonConfig(
                    "Утес дракона",
                    () =>
                    {
                        var request = new CastRequestTeleport
                        {
                            cid = cid,
                            town = "3"
                        };
                        _sessionController.SendMsg(request);
                    }),
                new MessageDialogButton.MessageButtonConfig(
                    "Отмена",
                    () =>
                    {
                        // Cancel sends nothing and forgets the pending pid, so no later "cast"
                        // reply triggers the reload.
                        _lastPid = null;
                        message.Close();
                    })
            });
        }

        private void UseItem(string itemId)
        {
            var request = new UseItemRequest
            {
                item_id = itemId
            };
            _sessionController.SendMsg(request);
        }

        /// <summary>
        /// Needs _magic to be set by a "magic" response. Pressing the button earlier leaves the list
        /// empty.
        /// </summary>
        private void UpdateAbils()
        {
            // Old rows are removed before the null check, so pressing the button with no data
            // still empties the list.
            ClearItems();

            if (_magic?.abils == null)
                return;

            for (var i = 0; i < _magic.abils.Length; i++)
            {
                var ability = _magic.abils[i];

                var item = Instantiate(ItemPrefab, Content);
                // cnt is shown in brackets after the name when it is zero or more; see
                // MagicListItem.Init.
                item.Init(ability.name, ability.cnt);

                // Only entries with canuse above zero get a working button; the others keep their
                // row but hide the button.
                if (ability.canuse > 0)
                {
                    item.CastButton.onClick.AddListener(() =>
                    {
                        // Each listener captures its own entry, so the row casts with that entry's
                        // cid and pid, and the panel closes right after the cast starts.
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

        private void UpdateKnight()
        {
            // Same flow as UpdateAbils but reads the knight array. Both views reuse the same rows,
            // so switching views rebuilds them.
            ClearItems();

            if (_magic?.knight == null)
                return;

            for (var i = 0; i < _magic.knight.Length; i++)
            {
                var ability = _magic.knight[i];

                var item = Instantiate(ItemPrefab, Content);
                item.Init(ability.name, ability.cnt);

                if (ability.canuse > 0)
                {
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
            // Stacks rows from the top down, each at minus the summed heights and spacings above
            // it. Example: two rows 100 high go to 0 and -120, y ends at 240, and Content becomes
            // 940 tall with its width kept.
            var y = 0f;

            foreach (var item in _items)
            {
                item.Position = new Vector2(0, -y);
                y += item.Size.y + Spacing;
            }

            Content.sizeDelta = new Vector2(Content.sizeDelta.x, y + BottomPadding);
        }

        private void Close()
        {
            // Returns the application state machine to whatever state came before, not to a fixed
            // state.
            _applicationFsm.ChangeState(_applicationFsm.PrevState);
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }

        /// <summary>
        /// Pids whose cast needs a target cell. This list is checked before TargetEnemySpells.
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
        /// Pids whose cast needs an enemy id.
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
