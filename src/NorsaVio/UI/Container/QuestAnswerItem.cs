/*
 * An answer button for QuestPanel that shows a label and raises Clicked when pressed; Size and
 * Position let the panel stack the rows.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NorsaVio.UI.Container
{
    public class QuestAnswerItem : MonoBehaviour
    {
        public Action Clicked;
        public TMP_Text Label;
        
        public Vector2 Size => (transform as RectTransform).sizeDelta;

        public Vector2 Position
        {
            set
            {
                (transform as RectTransform).anchoredPosition = value;
            }
        }
        
        public void Init(string label)
        {
            Label.text = label;

            // Adds a listener on every call; QuestPanel calls Init once per new row.
            GetComponent<Button>().onClick.AddListener((() =>
            {
                Clicked?.Invoke();
            }));
        }
    }
}
