/*
 * Read-only record of one mountain entry: a ground point plus two integer codes, all set once in
 * the constructor.
 */
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Decoration.Mountain.Provider
{
    public class MountainConfig
    {
        private Vector3 _point;
        private int _type;
        private int _subtype;
        
        public Vector3 Point => _point;
        public int Type => _type;
        public int Subtype => _subtype;

        public MountainConfig(Vector3 point, int type, int subtype)
        {
            _point = point;
            _type = type;
            _subtype = subtype;
        }
    }
}
