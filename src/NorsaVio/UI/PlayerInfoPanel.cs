/*
 * Shows a player's profile card. Show activates the panel and sends a person request for the local
 * player's id. Answers arrive as raw session messages, and only successful ones with cmd about are
 * parsed and written into the images and text fields. Close hides the pet block and returns the
 * state machine to its previous state.
 */
using System;
using System.Linq;
using NorsaVio.Base.AppFSM;
using NorsaVio.Network;
using NorsaVio.Network.Requests;
using NorsaVio.Network.Responses;
using NorsaVio.Services;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace NorsaVio.UI
{
    public class PlayerInfoPanel : MonoBehaviour
    {
        [Inject] private readonly ApplicationFSM _applicationFsm;
        [Inject] private readonly SessionController _sessionController;
        [Inject] private readonly IResourceProvider _resourceProvider;
        [Inject] private readonly IGifProvider _gifProvider;
        [Inject] private readonly Gameplay.LocalPlayerController _localPlayer;
        [SerializeField] private Button _closeButton;

        [Space]
        [SerializeField] private RawImage _avatarPlayer;
        [SerializeField] private RawImage _avatarPet;
        [SerializeField] private RawImage _iconClan;
        [SerializeField] private RawImage _iconAlliance;

        [Space]
        [SerializeField] private TMP_Text _nameValue;
        [SerializeField] private TMP_Text _raceValue;
        [SerializeField] private TMP_Text _lvlValue;
        [SerializeField] private TMP_Text _mottoValue;
        [SerializeField] private TMP_Text _hobbyValue;
        [SerializeField] private TMP_Text _clanValue;
        [SerializeField] private TMP_Text _allianceValue;
        [SerializeField] private TMP_Text _professionsValue;
        [SerializeField] private TMP_Text _aboutMyselfValue;

        [SerializeField] private GameObject _petObject;
        [SerializeField] private TMP_Text _petValue;

        private void Start()
        {
            // Unity runs Start the first time the panel is active, so the subscription is made
            // once, at that point.
            _sessionController.MessageReceived += MessageReceived;
            _closeButton.onClick.AddListener(Close);
        }

        private void MessageReceived(string message)
        {
            // Every session message comes through here, so the generic parse and the two checks
            // skip failed messages and other commands.
            var response = APIResponse.GetResponseObject(message);
            if (!response.Success) { return; }

            if (response.cmd != "about") { return; }

            var player = APIResponse.GetResponseOfType<PlayerInfoResponse>(message);
            UpdateStats(player);
        }

        /// <summary>
        /// Text fields are set at once, while each image is set whenever its load callback runs.
        /// </summary>
        public void UpdateStats(PlayerInfoResponse playerInfo)
        {
            SetImage(playerInfo.AvatarPlayer, _avatarPlayer);
            SetImage(playerInfo.AvatarPet, _avatarPet);
            SetImage(playerInfo.IconClan, _iconClan);
            SetImage(playerInfo.IconAlliance, _iconAlliance);

            _nameValue.text = playerInfo.nick;
            _raceValue.text = playerInfo.race_short;
            _lvlValue.text = playerInfo.lvl;
            _mottoValue.text = playerInfo.MottoValue;
            _hobbyValue.text = playerInfo.HobbyValue;
            _clanValue.text = playerInfo.ClanValue;
            _allianceValue.text = playerInfo.AllianceValue;
            SetProfessions(playerInfo.ProfessionsValues);
            _aboutMyselfValue.text = playerInfo.AboutMyselfValue;
        
            TrySetPet(playerInfo);
        }

        private void SetImage(string url, RawImage image)
        {
            // A missing URL leaves the image's current texture in place.
            if (url == null) { return; }

            if(!url.Contains("https://"))
            {
                url = $"https://game.example/{url}";
            }

            _resourceProvider.GetResource(url, (bytes) =>
            {
                _gifProvider.BuildGif(bytes, (texture) =>
                {
                    image.texture = texture;
                });
            });
        }

        /// <summary>
        /// Each profession becomes a "- name" line, e.g. [a, b] gives two lines; an empty array
        /// empties the field.
        /// </summary>
        private void SetProfessions(string[] values)
        {
            var buffer = string.Empty;
            foreach(var value in values)
            {
                buffer += "- " + value + "\n";
            }
            _professionsValue.text = buffer;
        }

        /// <summary>
        /// The pet block is only switched on here and only switched off in Close, so it stays
        /// visible until the panel is closed.
        /// </summary>
        private void TrySetPet(PlayerInfoResponse playerInfo)
        {
            if (!playerInfo.IsHavePet){ return; }
        
            _petObject.SetActive(true);
            _petValue.text = playerInfo.PetValue;
        }

        /// <summary>
        /// Each time the panel opens it asks again for the local player's profile; hiding it sends
        /// nothing.
        /// </summary>
        public void Show(bool show)
        {
            gameObject.SetActive(show);
            
            if (show)
            {
                _sessionController.SendMsg(new PlayerInfoRequest
                {
                    type = "person",
                    person_id = _localPlayer.PlayerData.Uid
                });
            }
        }

        private void Close()
        {
            // Hides the pet block so that a later profile without a pet does not show it, then
            // moves to the state machine's previous state.
            _petObject.SetActive(false);
            _applicationFsm.ChangeState(_applicationFsm.PrevState);
        }
    }
}
