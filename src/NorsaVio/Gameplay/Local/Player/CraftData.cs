/*
 * Read-only struct holding the string Work and the floats Tm and Tmr, all set once by the
 * constructor.
 */
namespace NorsaVio.Gameplay.Local.Player
{
    public struct CraftData
    {
        private string _work;
        private float _tm;
        private float _tmr;

        public string Work => _work;
        public float Tm => _tm;
        public float Tmr => _tmr;

        public CraftData(string work, float tm, float tmr)
        {
            _work = work;
            _tm = tm;
            _tmr = tmr;
        }
    }
}
