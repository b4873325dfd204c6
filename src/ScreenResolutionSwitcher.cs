using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScreenResolutionSwitcher : MonoBehaviour
{
    [SerializeField] private TMP_Dropdown _dropdown;
    [SerializeField] private Toggle _toggle;
    
    private int _currentRefreshRate;
    private Resolution[] _resolutions;
    private List<string> _listResolutions;
    private bool _isFullScreen;
    private int _shownValue;
    

    /// <summary>
    /// Only 60 Hz modes are listed. On a display with no 60 Hz mode the list and the dropdown are
    /// empty.
    /// </summary>
    private void Awake()
    {
        _currentRefreshRate = 60;
        _resolutions = GetResolutions();
        _listResolutions = GetStringResolutions().ToList();

        _isFullScreen = Screen.fullScreen;
    }

    private void OnEnable()
    {
        UpdateCurrentValues();
    }

    private void Start()
    {
        _dropdown.AddOptions(_listResolutions);

        // Repeated here because OnEnable runs before the options are added in Start.
        UpdateCurrentValues();
    }

    /// <summary>
    /// The first pass counts matches to size the array. The second pass fills it in
    /// Screen.resolutions order, which dropdown indices rely on.
    /// </summary>
    private Resolution[] GetResolutions()
    {
        Resolution[] resolutions = Screen.resolutions;

        var countItemWithCurrentRefreshRate = 0;

        foreach (var resolution in resolutions)
        {
            if (resolution.refreshRate == _currentRefreshRate)
            {
                countItemWithCurrentRefreshRate++;
            }
        }

        var i = 0;
        var filteredResolutions = new Resolution[countItemWithCurrentRefreshRate];

        foreach (var resolution in resolutions)
        {
            if (resolution.refreshRate == _currentRefreshRate)
            {
                filteredResolutions[i] = resolution;
                i++;
            }
        }

        return filteredResolutions;
    }

    private void UpdateCurrentValues()
    {
        var currentResolutionStr = string.Concat(Screen.width, "x", Screen.height);
        // IndexOf gives -1 when the current window size is not one of the listed modes; the
        // dropdown then shows its first option, which Apply does not take for a choice.
        _dropdown.value = _listResolutions.IndexOf(currentResolutionStr);
        _shownValue = _dropdown.value;

        _toggle.isOn = _isFullScreen;
    }

    private string[] GetStringResolutions()
    {
        var stringResolutions = new string[_resolutions.Length];

        for (var i = 0; i < _resolutions.Length; i++)
        {
            // Must match the "WxH" form built in UpdateCurrentValues, for example "1920x1080", or
            // IndexOf cannot find the current mode.
            stringResolutions[i] = _resolutions[i].width + "x" + _resolutions[i].height;
        }

        return stringResolutions;
    }

    /// <summary>
    /// Only stores the choice. The screen changes when Apply is called.
    /// </summary>
    public void SetFullScreen(bool value)
    {
        _isFullScreen = value;
    }
    
    public void Apply()
    {
        // The dropdown index maps straight into _resolutions because the options were added in the
        // same order. The window keeps its size until another option than the shown one is picked.
        var resolution = _dropdown.value != _shownValue
            ? _resolutions[_dropdown.value]
            : new Resolution { width = Screen.width, height = Screen.height };
        _shownValue = _dropdown.value;
        Screen.SetResolution(resolution.width, resolution.height, _isFullScreen);
    }
}
