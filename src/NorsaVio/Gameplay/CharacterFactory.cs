/*
 * Picks a character prefab by race, account level and sex from serialized settings and
 * instantiates it through the Zenject container, so the new character's injected fields are
 * filled. An unknown race falls back to the first race config, and an out-of-range level falls
 * back to the first prefab. An empty list throws.
 */
using System;
using UnityEngine;
using Zenject;

namespace NorsaVio.Gameplay
{
    public class CharacterFactory : IFactory<int, int, bool, CharController>
    {
        [Serializable]
        public class SpawnerSettings
        {
            [Serializable]
            public class CharacterConfig
            {
                public int Race;
                public CharController[] MalePrefabs;
                public CharController[] FemalePrefabs;

                private CharController GetItem(CharController[] chars, int acclvl)
                {
                    if (chars == null || chars.Length == 0)
                    {
                        throw new Exception("Characters config is empty");
                    }

                    // Levels count from 1: acclvl 3 picks index 2. A level of 0, a negative level
                    // or one above the count picks index 0.
                    acclvl--;

                    if (acclvl >= chars.Length || acclvl < 0)
                        acclvl = 0;

                    return chars[acclvl];
                }

                public CharController GetPrefab(bool male, int acclvl)
                {
                    if (male) 
                        return GetItem(MalePrefabs, acclvl);

                    return GetItem(FemalePrefabs, acclvl);
                }
            }

            public CharacterConfig[] Characters;

            public CharacterConfig GetRace(int race)
            {
                if (Characters == null || Characters.Length == 0)
                {
                    throw new Exception("Characters config is empty");
                }

                foreach (var c in Characters)
                {
                    if (c.Race == race)
                        return c;
                }

                // A race with no matching entry uses the first config instead of failing.
                return Characters[0];
            }
        }

        private readonly DiContainer _container;
        private readonly SpawnerSettings _settings;

        private CharacterFactory(DiContainer container, SpawnerSettings settings)
        {
            _container = container;
            _settings = settings;
        }

        public CharController Create(int race, int acclvl, bool male)
        {
            var prefab = _settings.GetRace(race).GetPrefab(male, acclvl);
            // InstantiatePrefab runs container injection on the new object, which is how the
            // character's camera field gets set.
            return _container.InstantiatePrefab(prefab)
                .GetComponent<CharController>();
        }
    }
}
