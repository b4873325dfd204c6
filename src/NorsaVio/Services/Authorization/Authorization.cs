/*
 * Handles the server's reply to an auth request. Process drops replies whose action is not "auth"
 * and hands failures to the error handlers. On success it fills the local player's data, spawn
 * position and craft state, asks for battle status when a battle id is present, and then sends
 * SetRoomRequest. Every dialog is shown while the FSM sits in the paused state and is closed
 * through PausedState.OnResume, which each handler overwrites. A "teleport" error instead re-sends
 * the same request after a delay until a retry budget runs out.
 */
using System.Collections;
using System.Collections.Generic;
using NorsaVio.Base.AppFSM;
using NorsaVio.Gameplay.Local.Player;
using NorsaVio.Helpers;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Responses;
using NorsaVio.Services.MessageConverter;
using Zenject;
using UnityEngine;
using NorsaVio.UI.MessageDialog;
using NorsaVio.Gameplay;
using static NorsaVio.UI.MessageDialog.MessageDialogButton;


namespace NorsaVio.Services.Authorization
{
    public class Authorization
    {
        [Inject] private readonly SessionController _sessionController;
        [Inject] private readonly ApplicationFSM _appFsm;
        [Inject] private readonly GameplayState _gameplayState;
        [Inject] private readonly PausedState _pausedState;
        [Inject] private LocalPlayerController _localPlayer;
        [Inject] private readonly MessagePanel.Factory _messageFactory;
        [Inject] private readonly OSQualifier _osQualifier;
        [Inject] private readonly MessageConverter.MessageConverter _messageConverter;
        [Inject] private readonly Settings _settings;
        [Inject] private readonly AsyncProvider _asyncProvider;

        private int _countTryAuth = 6;

        public void Process(APIResponse apiResponse, string message, AuthRequest authRequest)
        {
            if (apiResponse.a != "auth" || TryErrorProcess(apiResponse, authRequest))
                return;
            
            var response = APIResponse.GetResponseOfType<AuthResponse>(message);
            
            // An update warning keeps the FSM paused until its continue button enters gameplay,
            // but the player, spawn, craft and battle data below are still processed right away.
            if(!TryWarningProcessing(response))
                _appFsm.ChangeState(_gameplayState);
            
            PlayerDataProcessing(response);
            SpawnDataProcessing(response);
            CraftDataProcessing(response);
            BattleProcessing(response);

            _sessionController.SendMsg(new SetRoomRequest());
        }
        
        private void PlayerDataProcessing(AuthResponse response)
        {
            // Any sex value other than "m" counts as not male.
            var male = response.info.sex == "m";
            var level = response.info.acclvl;
            // walk must hold at least two entries, run time then walk time, in en-US format, or
            // parsing throws.
            var maxRunTime = float.Parse(response.walk[0], _settings.NumberFormat);
            var walkTime = float.Parse(response.walk[1], _settings.NumberFormat);

            _localPlayer.PlayerData = new PlayerData(response.uid, response.info.rc, male, level, maxRunTime, walkTime);
        }

        private void SpawnDataProcessing(AuthResponse response)
        {
            // pos is read as room index, x, y, z. The room index is parsed with the device culture
            // and the coordinates with en-US rules.
            int indexRoom = int.Parse(response.pos[0]);
            var x = float.Parse(response.pos[1], _settings.NumberFormat);
            var y = float.Parse(response.pos[2], _settings.NumberFormat);
            var z = float.Parse(response.pos[3], _settings.NumberFormat);

            // An exact (0, 0, 140) from the server is swapped for Settings.SpawnPoint; any other
            // position is used as sent.
            if (x == 0 && y == 0 && z == 140)
            {
                x = _settings.SpawnPoint.x;
                y = _settings.SpawnPoint.y;
                z = _settings.SpawnPoint.z;
            }
            
            var pos = new Vector3(x, y, z);
            _localPlayer.PlayerSpawnData = new PlayerSpawnData(indexRoom, pos);
        }

        private void CraftDataProcessing(AuthResponse response)
        {
            // Without a craft block, CraftData keeps whatever it held.
            if(response.craft == null) return;
            var recipe = response.craft.work;
            var startCraftTime = response.craft.tm;
            var craftDuration = response.craft.tmr;
            _localPlayer.CraftData = new CraftData(recipe, startCraftTime, craftDuration);
        }
        
        #region ErrorProcessing

        private bool TryErrorProcess(APIResponse response, AuthRequest authRequest)
        {
            if(response.Success)
                return false;

            // The specific errors are tried in this order and the first match handles the error;
            // only an unmatched error reaches the generic dialog below.
            if (ErrorVersion(response) ||
                ErrorTeleportingProcess(response, authRequest) ||
                ErrorTeleport(response) ||
                ErrorTown(response))
            {
                return true;
            }
            
            var messagePanel = _messageFactory.Create(_messageConverter.TryConvertMessage(response.err), new[] { new MessageButtonConfig("Закрыть", () =>
            {
                _appFsm.ChangeState(_appFsm.PrevState);
            }) });
            
            // OnResume is set after the panel exists so that the paused state can close it; any
            // earlier handler is overwritten.
            _pausedState.OnResume = () =>
            {
                messagePanel.Close();
            };
            
            _appFsm.ChangeState(_pausedState);

            return true;
        }

        private bool ErrorVersion(APIResponse response)
        {
            if (response.err != "wrong version")
                return false;
            
            // The download link is picked per platform through OSQualifier from the Settings URLs.
            string urlDownload = _osQualifier.GetOSValue(_settings.UrlEditor, _settings.UrlWindows, _settings.UrlAndroid, _settings.UrlIos, _settings.UrlDefault);

            var buttonConfigs = new List<MessageButtonConfig>();
            // The dialog offers quitting or opening the download link, and neither button leaves
            // the paused state.
            buttonConfigs.Add(new MessageButtonConfig("Выйти", Application.Quit));
            buttonConfigs.Add(new MessageButtonConfig("Обновить", () => Application.OpenURL(urlDownload)));

            var messageDialog = _messageFactory.Create(
                _messageConverter.TryConvertMessage(response.err),
                buttonConfigs.ToArray());
            
            _pausedState.OnResume = () => messageDialog.Close();
            _appFsm.ChangeState(_pausedState);

            return true;
        }

        private bool ErrorTeleportingProcess(APIResponse response, AuthRequest authRequest)
        {
            if (response.err != "teleport")
                return false;
            
            // Awaiting reconnection; the retries stay in the paused state that the first one enters.
            if (!_appFsm.EqualsState(_pausedState))
                _appFsm.ChangeState(_pausedState);

            // The check above has already paused the FSM, so the retry only schedules ResendAuth
            // and the dialog branch needs no state change.
            if (_countTryAuth > 0)
            {
                // The request is re-sent after 5 s, waited in a coroutine so frames go on. Up to 6
                // retries are made before the dialog appears.
                _countTryAuth--;
                _asyncProvider.StartAsync(ResendAuth(authRequest));
            }
            else
            {
                var messagePanel = _messageFactory.Create(_messageConverter.TryConvertMessage(response.err), 
                    new[] { new MessageButtonConfig("Закрыть", () => { _appFsm.ChangeState(_appFsm.PrevState); }) });
                
                _pausedState.OnResume = () => messagePanel.Close();
            }
            
            return true;
        }

        private IEnumerator ResendAuth(AuthRequest authRequest)
        {
            // WaitForSeconds counts scaled time, after which the same AuthRequest object is sent
            // again.
            yield return new WaitForSeconds(5f);
            _sessionController.SendMsg(authRequest);
        }

        private bool ErrorTeleport(APIResponse response)
        {
            if (response.err != "wrong teleport")
                return false;
            
            // Shows the server's err_teleport text as it is, without MessageConverter.
            var messagePanel = _messageFactory.Create(response.err_teleport, new[] { new MessageButtonConfig("Закрыть",
                () => { _appFsm.ChangeState(_appFsm.PrevState); }) });
            
            _pausedState.OnResume = () => messagePanel.Close();
            _appFsm.ChangeState(_pausedState);

            return true;
        }

        private bool ErrorTown(APIResponse response)
        {
            if (response.err != "wrong town")
                return false;
            
            // The second button's label appends err_town_name and the button opens err_town_url,
            // leaving the FSM paused.
            var messagePanel = _messageFactory.Create(
                _messageConverter.TryConvertMessage(response.err), new[] {
                new MessageButtonConfig("Закрыть", () => _appFsm.ChangeState(_appFsm.PrevState)), 
                new MessageButtonConfig("В " + response.err_town_name, () => Application.OpenURL(response.err_town_url)) });
            
            _pausedState.OnResume = () => messagePanel.Close();
            _appFsm.ChangeState(_pausedState);

            return true;
        }

        #endregion


        private bool TryWarningProcessing(AuthResponse response)
        {
            // Any non-null client_last_ver triggers the warning; its value is not compared with
            // the running version.
            if (response.client_last_ver != null)
            {            
                string urlDownload = _osQualifier.GetOSValue(_settings.UrlEditor, _settings.UrlWindows, _settings.UrlAndroid, _settings.UrlIos, _settings.UrlDefault);

                var buttonConfigs = new List<MessageButtonConfig>();
                // Continue enters gameplay directly, and returning true stops Process from doing
                // so itself.
                buttonConfigs.Add(new MessageButtonConfig("Продолжить", () => { _appFsm.ChangeState(_gameplayState); }));
                buttonConfigs.Add(new MessageButtonConfig("Обновить", () => Application.OpenURL(urlDownload)));

                var messageDialog = _messageFactory.Create(
                    "Есть более новая версия приложения. Рекомендуется обновить приложение.",
                    buttonConfigs.ToArray());
            
                _pausedState.OnResume = () => messageDialog.Close();
                _appFsm.ChangeState(_pausedState);

                return true;
            }

            return false;
        }

        private void BattleProcessing(AuthResponse response)
        {
            if (response.bid == null)
                return;
            // A non-null bid asks for that battle's status before Process sends SetRoomRequest.
            _sessionController.SendMsg(new BattleStatusRequest { bid = response.bid });
        }
    }
}
