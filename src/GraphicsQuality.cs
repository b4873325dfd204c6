/*
 * Applies the graphics options stored in PlayerPrefs to the scene: detail objects, shadows, LOD
 * bias and skybox domes. Start applies all four once, and GraphicsQualityPanel calls the same
 * public methods again after each toggle change. Start also subscribes to application state
 * changes so weak machines get a warning on entering gameplay.
 */
using System.Collections.Generic;
using NorsaVio.Base.AppFSM;
using NorsaVio.UI.MessageDialog;
using NorsaVio.Environment.Weather;
using UnityEngine;
using Zenject;

public class GraphicsQuality : MonoBehaviour
{
    [SerializeField] private List<SkyDome> skyboxDomes;

    [Inject] private readonly MessagePanel.Factory _messageFactory;
    [Inject] private readonly ApplicationFSM _appFsm;

    private void Start()
    {
        ApplyObjects();
        ApplyShadows();
        ApplyHightQbjectsQuality();
        ApplyDynamicSkybox();
        
        _appFsm.StateChanged += state =>
        {
            if (state is GameplayState)
            {
                // systemMemorySize is in megabytes and processorFrequency in megahertz, so this
                // fires below 1908 MB of memory or 1200 MHz. The dialog appears each time the
                // state becomes gameplay.
                if (SystemInfo.systemMemorySize < 1908 || SystemInfo.processorFrequency < 1200)
                {
                    var btnConfig = new MessageDialogButton.MessageButtonConfig("Ок");
                    var message = _messageFactory.Create(
                        "Ваш компьютер очень устарел. Стабильность работы клиента не гарантируется.",
                        new[] { btnConfig });
                    // Clicking the single button destroys the message panel.
                    btnConfig.OnClick = () => { Destroy(message.gameObject); };
                }
            }
        };
    }
    
    public void ApplyObjects()
    {
        DetailingObjectsHandler.UpdateDetailingObjects(PlayerPrefs.GetInt("detailingObjects") > 0);
    }

    public void ApplyShadows()
    {
        // A missing key reads as 0, so shadows are off by default. Any value other than 0 or 1
        // leaves QualitySettings.shadows as it was.
        switch (PlayerPrefs.GetInt("detailingShadows"))
        {
            //отключить 
            case 0:
                QualitySettings.shadows = ShadowQuality.Disable;
                break;

            //включить мягкие
            case 1:
                QualitySettings.shadows = ShadowQuality.All;
                break;
        }
    }

    public void ApplyHightQbjectsQuality()
    {
        if (PlayerPrefs.GetInt("hightQbjectsQuality") > 0)
        {
            // A bias of 2 keeps higher-detail LOD levels out to greater distances than the bias of
            // 1 used otherwise.
            QualitySettings.lodBias = 2f;
        }
        else
        {
            QualitySettings.lodBias = 1f;
        }
    }

    public void ApplyDynamicSkybox()
    {
        if (PlayerPrefs.GetInt("dynamycSkybox") > 0)
        {
            foreach (SkyDome skyboxDome in skyboxDomes)
            {
                skyboxDome.gameObject.SetActive(true);
            }
        }
        else
        {
            foreach (SkyDome skyboxDome in skyboxDomes)
            {
                skyboxDome.gameObject.SetActive(false);
            }
        }
    }
}
