/*
 * Collects a login, a password and a digit code typed on an on-screen keypad, restores saved
 * values from PlayerPrefs at start, and hands all three to the LoginInit callback when the login
 * button is pressed. The keypad buttons are shuffled in the layout once, while each keeps the
 * digit of its array index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI
{
    public class LoginPanel : MonoBehaviour
    {
        /// <summary>
        /// Receives login, password and code, in that order.
        /// </summary>
        public Action<string, string, string> LoginInit;

        public Button[] Keys;
        public Button ResetButton;

        public InputField LoginInput;
        public InputField PasswordInput;
        public Button LoginButton;
        public Button TogglePwdButton;
        public TMPro.TMP_InputField DigPwdIndication;
        
        public Toggle saveLogin;
        public Toggle saveCode;

        private string _code = string.Empty;

        private void Start()
        {
            for (var i = 0; i < Keys.Length; i++)
            {
                // The loop index is copied so each listener captures its own value; capturing i
                // would give every key the final value Keys.Length.
                var key = i;
                Keys[i].onClick.AddListener(() => KeyPressed(key));
            }

            // Shuffling changes only sibling order, not the digit wired to each button, so
            // on-screen positions change while Keys[3] still enters 3.
            ShuffleKeys();

            LoginButton.onClick.AddListener(Login);
            ResetButton.onClick.AddListener(ResetCode);
            TogglePwdButton.onClick.AddListener(TogglePasswordVisibility);

            if (PlayerPrefs.HasKey("login"))
            {
                LoginInput.text = PlayerPrefs.GetString("login");
            }
            
            if (PlayerPrefs.HasKey("password"))
            {
                PasswordInput.text = PlayerPrefs.GetString("password");
            }
            
            if (PlayerPrefs.HasKey("code"))
            {
                _code = PlayerPrefs.GetString("code");
            }
        }

        private void TogglePasswordVisibility()
        {
            if (PasswordInput.contentType == InputField.ContentType.Password)
            {
                PasswordInput.contentType = InputField.ContentType.Standard;
            }
            else
            {
                PasswordInput.contentType = InputField.ContentType.Password;
            }
            // Redraws the field so the new content type shows at once.
            PasswordInput.ForceLabelUpdate();
        }

        private void KeyPressed(int key)
        {
            // The code is capped at 8 digits; further presses are ignored until ResetCode clears
            // it.
            if (_code.Length > 7)
            {
                return;
            }

            _code += key.ToString();
            DigPwdIndication.text = _code;
        }

        private void ResetCode()
        {
            _code = string.Empty;
            DigPwdIndication.text = _code;
        }

        private void Login()
        {
            var login = LoginInput.text;
            var password = PasswordInput.text;
            // The password and the code are sent as typed, so no copy of them is kept; one that an
            // earlier version kept is removed.
            if (saveLogin.isOn)
            {
                PlayerPrefs.SetString("login", login);
                PlayerPrefs.DeleteKey("password");
            }

            if (saveCode.isOn)
            {
                PlayerPrefs.DeleteKey("code");
            }
            LoginInit?.Invoke(login, password, _code);
        }

        private void ShuffleKeys()
        {
            for (var i = 0; i < Keys.Length; i++)
            {
                // Random.Range with integer bounds excludes the maximum, so each index is in
                // 0..Keys.Length-1; later moves can shift keys placed earlier.
                Keys[i].transform.SetSiblingIndex(UnityEngine.Random.Range(0, Keys.Length));
            }
        }

        public void Show(bool show)
        {
            gameObject.SetActive(show);
        }
    }
}
