// Stand-in for the Unity editor's two scenes and the engine's scene loading: builds the launcher
// scene (index 0) and the game scene (index 1) the way Unity would load them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NorsaVio.Base;
using NorsaVio.Environment.Map.Object;
using NorsaVio.Environment.Weather;
using NorsaVio.Environment.Weather.TimeDay;
using NorsaVio.Gameplay;
using NorsaVio.Launcher;
using NorsaVio.ResourceLoading;
using NorsaVio.Territories;
using NorsaVio.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Zenject;
using Object = UnityEngine.Object;

namespace NorsaVio.Host
{
    public static class Scenes
    {
        /// <summary>
        /// The game scene's shared objects: each is instantiated once under the root, and an
        /// installer field of exactly one of these types receives that instance.
        /// </summary>
        private static readonly Type[] SceneObjects = { typeof(TimeOfWorld), typeof(SkyVisualizator), typeof(GraphicsQuality), typeof(DetailingObject) };

        /// <summary>
        /// The game scene's injection context; Build clears it first, so it is null after a
        /// launcher build or an unknown index.
        /// </summary>
        public static SceneContext Context { get; private set; }

        public static void Install() => Engine.SceneBuilder = Build;

        /// <summary>
        /// Index 0 builds the launcher menu and 1 the game scene; any other index builds nothing
        /// and returns false.
        /// </summary>
        public static bool Build(int index)
        {
            Context = null;
            if (index == 0)
            {
                Object.Instantiate(Prefab("LauncherMenu", typeof(LauncherMenu))).name = "LauncherMenu";
                return true;
            }
            if (index != 1)
            {
                return false;
            }

            // Built inactive and activated after injection, as the scene context injects scene objects first.
            var root = new GameObject("GameScene");
            root.SetActive(false);
            new GameObject("EventSystem", typeof(EventSystem)).transform.SetParent(root.transform);
            // Keyed by type, each value is the component of that type on the new instance under
            // root.
            var scene = SceneObjects.ToDictionary(t => t, t => (Component)Object.Instantiate(Prefab(t.Name, t), root.transform).GetComponent(t));
            // The scene's graphics settings switch the sky's domes.
            typeof(GraphicsQuality).GetField("skyboxDomes", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene[typeof(GraphicsQuality)], scene[typeof(SkyVisualizator)].GetComponentsInChildren<SkyDome>(true).ToList());
            // Installers are created and their fields filled before the SceneContext exists, so
            // Run sees them complete.
            var installers = new MonoInstaller[]
            {
                Installer<AppInstaller>(root, scene), Installer<UIInstaller>(root, scene), Installer<EnvironmentInstaller>(root, scene),
                Installer<TerritoriesInstaller>(root, scene), Installer<ResourceLoadInstaller>(root, scene)
            };
            Context = root.AddComponent<SceneContext>();
            // Both settings installers load from Resources under Installers/.
            Context.ScriptableObjectInstallers = new List<ScriptableObjectInstaller>
            {
                Resources.Load<AppSettingsInstaller>("Installers/AppSettingsInstaller"),
                Resources.Load<GameplaySettingsInstaller>("Installers/GameplaySettingsInstaller")
            };
            Context.Installers = installers.ToList();
            Context.Run();
            root.SetActive(true);
            return true;
        }

        /// <summary>
        /// Creates the installer on its own object under root and sets every Component-typed field,
        /// public or not. A field whose exact type is a scene object gets the shared instance. Any
        /// other field, including one of a base type, gets the component on a prefab itself,
        /// shipped or placeholder, which is not instantiated here.
        /// </summary>
        private static T Installer<T>(GameObject root, Dictionary<Type, Component> scene) where T : MonoInstaller
        {
            var installer = new GameObject(typeof(T).Name).AddComponent<T>();
            installer.transform.SetParent(root.transform);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var field in typeof(T).GetFields(flags).Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
            {
                var value = scene.TryGetValue(field.FieldType, out var sceneObject) ? sceneObject : Prefab(field.FieldType.Name, field.FieldType).GetComponent(field.FieldType);
                field.SetValue(installer, value);
            }
            return installer;
        }

        /// <summary>
        /// The prefab that the project ships under Resources/Prefabs, else a blank placeholder of that type.
        /// </summary>
        private static GameObject Prefab(string name, Type type)
        {
            // For example, a TimeOfWorld lookup reads Prefabs/TimeOfWorld.
            var shipped = Resources.Load<GameObject>("Prefabs/" + name);
            return shipped != null ? shipped : Engine.CreatePrefab(name, type);
        }
    }
}
