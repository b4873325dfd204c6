/*
 * Loads the mountain layout from a text resource once, when Zenject calls Initialize, and keeps
 * one MountainConfig per line in Mountains. Separately, InstantiateObject clones a prefab from the
 * injected Settings.
 */
using UnityEngine;
using Zenject;

namespace NorsaVio.Environment.Map.Object.Decoration.Mountain.Provider
{
    public class MountainsProvider : IInitializable
    {
        private const string MountainsPath = "mountains";

        private readonly Settings _settings;
        private MountainConfig[] _mountains;
        
        public MountainConfig[] Mountains => _mountains;
        
        public MountainsProvider(Settings settings)
        {
            _settings = settings;
        }

        public void Initialize()
        {
            // Every line must be valid; the newline that ends the generator's last line is dropped.
            var lines = Resources.Load<TextAsset>(MountainsPath).text.TrimEnd('\n').Split('\n');
            _mountains = new MountainConfig[lines.Length];
            for (var i = 0; i < lines.Length; i++)
            {
                _mountains[i] = Parser.ParseMountainConfig(lines[i]);
            }
        }

        public Mountain InstantiateObject(int type, int subtype)
        {
            // The prefab is chosen by using subtype as an index into mounbtainPrefabs, so the
            // index must be within that array.
            return UnityEngine.Object.Instantiate(_settings.mounbtainPrefabs[subtype]);
        }
    }

    internal static class Parser
    {
        internal static MountainConfig ParseMountainConfig(string line)
        {
            // Expects four space-separated integers: type, subtype, x, z. For example, "1 2 300
            // -450" gives point (300, 0, -450), type 1, subtype 2. A non-integer word or fewer
            // than four words throws.
            var words = line.Split(' ');
            var type = int.Parse(words[0]);
            var subtype = int.Parse(words[1]);
            var posX = int.Parse(words[2]);
            var posZ = int.Parse(words[3]);
            return new MountainConfig(new Vector3(posX, 0f, posZ), type, subtype);
        }
    }
}
