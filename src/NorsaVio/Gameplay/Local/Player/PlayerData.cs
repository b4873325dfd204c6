/*
 * Read-only player record with Uid, Race, the Male flag, AccLvl, MaxRunTime and WalkTime, set only
 * by the constructor and exposed through getters. A default instance has a null Uid, zero numbers
 * and Male false.
 */
namespace NorsaVio.Gameplay.Local.Player
{
    public struct PlayerData
    {
        private string _uid;
        private int _race;
        private bool _male;
        private int _accLvl;
        private float _maxRunTime;
        private float _walkTime;

        public string Uid => _uid;
        public int Race => _race;
        public bool Male => _male;
        public int AccLvl => _accLvl;
        public float MaxRunTime => _maxRunTime;
        public float WalkTime => _walkTime;

        public PlayerData(string uid, int race, bool male, int accLvl, float maxRunTime, float walkTime)
        {
            _uid = uid;
            _race = race;
            _male = male;
            _accLvl = accLvl;
            _maxRunTime = maxRunTime;
            _walkTime = walkTime;
        }
    }
}
