/*
 * Settings panel with four toggles. Each toggle writes a 0 or 1 flag to PlayerPrefs and then has
 * GraphicsQuality reapply every option. Whenever the panel is enabled, the toggles are set from
 * the stored flags, so they show values saved earlier.
 */
using UnityEngine;
using UnityEngine.UI;

public class GraphicsQualityPanel : MonoBehaviour
{
    [SerializeField] private Toggle _toggleHighPoly;
    [SerializeField] private Toggle _toggleShadows;
    [SerializeField] private Toggle _toggleHightQbjectsQuality;
    [SerializeField] private Toggle _toggleDynamycSkybox;

    [Zenject.Inject] private readonly GraphicsQuality _graphicsQuality;

    private int _detailingLevelShadows;
    private int _dynamycSkybox;

    private void Start()
    {
        _toggleHighPoly.onValueChanged.AddListener(SetDetailingObjects);
        _toggleShadows.onValueChanged.AddListener(SetDetailingShadows);
        _toggleHightQbjectsQuality.onValueChanged.AddListener(SetHightQbjectsQuality);
        _toggleDynamycSkybox.onValueChanged.AddListener(SetDynamicSkybox);
    }

    /// <summary>
    /// On the first enable this runs before Start, so the toggles are set before any listener
    /// exists. On later enables, a changed isOn fires its listener, which writes the same flag
    /// back.
    /// </summary>
    private void OnEnable()
    {
        _toggleHighPoly.isOn = PlayerPrefs.GetInt("detailingObjects") > 0;
        _toggleShadows.isOn = PlayerPrefs.GetInt("detailingShadows") > 0;
        _toggleHightQbjectsQuality.isOn = PlayerPrefs.GetInt("hightQbjectsQuality") > 0;
        _toggleDynamycSkybox.isOn = PlayerPrefs.GetInt("dynamycSkybox") > 0;
    }

    public void SetDetailingObjects(bool value)
    {
        _dynamycSkybox = value ? 1 : 0;
        PlayerPrefs.SetInt("detailingObjects", _dynamycSkybox);

        Apply();
    }

    public void SetDetailingShadows(bool value)
    {
        // The stored 1 maps to ShadowQuality.All in GraphicsQuality.ApplyShadows.
        _detailingLevelShadows = value ? 1 : 0;
        PlayerPrefs.SetInt("detailingShadows", _detailingLevelShadows);

        Apply();
    }

    public void SetHightQbjectsQuality(bool value)
    {
        _dynamycSkybox = value ? 1 : 0;
        PlayerPrefs.SetInt("hightQbjectsQuality", _dynamycSkybox);
        Apply();
    }

    public void SetDynamicSkybox(bool value)
    {
        Debug.Log("GraphicsQualityPanel SetDynamicSkybox " + value);
        _dynamycSkybox = value ? 1 : 0;
        PlayerPrefs.SetInt("dynamycSkybox", _dynamycSkybox);
        Apply();
    }

    /// <summary>
    /// All four settings are reapplied whichever toggle changed, so the scene always matches the
    /// stored flags.
    /// </summary>
    private void Apply()
    {
        _graphicsQuality.ApplyDynamicSkybox();
        _graphicsQuality.ApplyShadows();
        _graphicsQuality.ApplyHightQbjectsQuality();
        _graphicsQuality.ApplyObjects();
    }
}
