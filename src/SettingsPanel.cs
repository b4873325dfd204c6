/*
 * Binds a settings UI to the injected orbit camera, its optional DrawDistance component and world
 * time. Each slider maps its 0 to 1 value linearly onto a min to max range, and the camera's or
 * draw distance's change events map the current value back onto the slider and its label. All
 * wiring happens once in Start. The close button switches the application state machine to the
 * gameplay state, and Show toggles the panel's GameObject.
 */
using System;
using NorsaVio.Base.AppFSM;
using NorsaVio.Environment.Weather.TimeDay;
using NorsaVio.Gameplay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SettingsPanel : MonoBehaviour
{
    [Inject] private readonly ApplicationFSM _applicationFsm;
    [Inject] private readonly GameplayState _gameplayState;
    
    [Inject] private readonly OrbitCamera _camera;
    private DrawDistance drawDistance;

    [Inject] private readonly TimeOfWorld _time;
    
    public Button CloseButton;

    public Slider ZoomSlider;
    public TMP_Text CurrentZoomLable;
    public TMP_Text MinZoomLable;
    public TMP_Text MaxZoomLable;

    public Slider DrawDistanceSlider;
    public TMP_Text CurrentDrawDistanceLable;
    public TMP_Text MinDrawDistanceLable;
    public TMP_Text MaxDrawDistanceLable;
    
    public TMP_InputField TimeInput;

    private void Start()
    {
        drawDistance = _camera.GetComponent<DrawDistance>();
        
        CloseButton.onClick.AddListener(() =>
        {
            _applicationFsm.ChangeState(_gameplayState);
        });

        TimeInput.onEndEdit.AddListener(value =>
        {
            DateTime current = DateTime.Now;
            // Text that fails to parse leaves world time unchanged.
            if(DateTime.TryParse(value, out current))
            {
                _time.SetTime(current);
            }
        });
        
        _camera.DistanceChanged += () =>
        {
            CurrentZoomLable.text = _camera.CurrentDistance.ToString("0.00");
            // Writes the slider without notifying, so its listener does not set the distance
            // again; for example, min 2, max 10 and distance 4 give (4-2)/8 = 0.25.
            ZoomSlider.SetValueWithoutNotify((_camera.CurrentDistance - _camera.MinDistance) / (_camera.MaxDistance - _camera.MinDistance));
        };
        
        ZoomSlider.onValueChanged.AddListener(value =>
        {
            // Inverse of the mapping in DistanceChanged: 0.25 with a range of 2 to 10 gives 2 +
            // 8*0.25 = 4.
            _camera.CurrentDistance = _camera.MinDistance + (_camera.MaxDistance - _camera.MinDistance) * value;
        });

        MinZoomLable.text = _camera.MinDistance.ToString("0.0");
        MaxZoomLable.text = _camera.MaxDistance.ToString("0.0");
        CurrentZoomLable.text = _camera.CurrentDistance.ToString("0.00");
        // Assigning value directly fires the listener when the value changes, so the camera moves
        // to the middle of its range.
        ZoomSlider.value = 0.5f;


        // Without a DrawDistance component on the camera, the draw-distance slider and labels are
        // left unbound.
        if (drawDistance != null)
        {
            drawDistance.GlobalDistanceMultChanged += () =>
            {
                CurrentDrawDistanceLable.text = drawDistance.GlobalDistanceMult.ToString("0.00");
                DrawDistanceSlider.SetValueWithoutNotify((drawDistance.GlobalDistanceMult - drawDistance.MinRangeMult) / (drawDistance.MaxRangeMult - drawDistance.MinRangeMult));
            };
            
            DrawDistanceSlider.onValueChanged.AddListener(value =>
            {
                drawDistance.GlobalDistanceMult = drawDistance.MinRangeMult + (drawDistance.MaxRangeMult - drawDistance.MinRangeMult) * value;
            });

            MinDrawDistanceLable.text = drawDistance.MinRangeMult.ToString("0.0");
            MaxDrawDistanceLable.text = drawDistance.MaxRangeMult.ToString("0.0");
            CurrentDrawDistanceLable.text = drawDistance.GlobalDistanceMult.ToString("0.00");
            DrawDistanceSlider.value = 0.5f;
        }
    }

    public void Show(bool show)
    {
        gameObject.SetActive(show);
    }
}
