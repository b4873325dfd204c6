/*
 * A map image that forwards every pointer click, with its event data, to subscribers of Clicked.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace NorsaVio.UI.Components
{
    public class MapViewer : MonoBehaviour, IPointerClickHandler
    {
        public event Action<PointerEventData> Clicked;
        
        /// <summary>
        /// Looks up the RawImage on every access.
        /// </summary>
        public RawImage Image => GetComponent<RawImage>();
        
        public void SetTexture(Texture2D texture)
        {
            Image.texture = texture;
        }
        
        public void OnPointerClick(PointerEventData eventData)
        {
            Clicked?.Invoke(eventData);
        }
    }
}
