/*
 * A scriptable-object installer created from the asset menu. Its four serialized settings objects
 * are edited in the inspector and bound as instances so that services can inject them.
 */
using NorsaVio.Environment.Map.Provider;
using NorsaVio.UI.MessageDialog;
using UnityEngine;
using Zenject;

namespace NorsaVio.Base
{
    [CreateAssetMenu(fileName = "AppSettingsInstaller", menuName = "Installers/AppSettingsInstaller")]
    public class AppSettingsInstaller : ScriptableObjectInstaller<AppSettingsInstaller>
    {
        public Settings MapProviderSettings;
        public AppController.AppSettings AppSettings;
        public MessageFactory.Settings MessageSettings;

        public NorsaVio.UI.MapPanel.Settings MapPanelSettings;
       
        public override void InstallBindings()
        {
            // Each instance is bound by its own type, which is the type injecting classes request.
            Container.BindInstance(MapProviderSettings);
            Container.BindInstance(AppSettings);
            Container.BindInstance(MessageSettings);
            Container.BindInstance(MapPanelSettings);
        }
    }
}
