using NorsaVio.Environment.Pools;
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Interactive
{
    /// <summary>
    /// Base class for gatherable objects; the id is derived from their world position.
    /// </summary>
    public class ObjectInteractive : PoolingObject
    {
        public static int GetId(float x, float y)
        {
            // The id comes from the text of the two numbers with a separator between them, so
            // pairs such as (1, 23) and (12, 3) give different texts.
            // The hash is computed here, as string.GetHashCode differs between processes.
            var res = string.Format("{0};{1}", x, y);
            var hash = 0;
            foreach (var c in res)
            {
                hash = hash * 31 + c;
            }
            return hash;
        }

        public void DisposeItem()
        {
            Destroy(gameObject);
        }
    }
}
