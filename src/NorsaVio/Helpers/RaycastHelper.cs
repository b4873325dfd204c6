/*
 * Queries the scene straight down from above a position and treats objects on layer 8 as map
 * tiles. It snaps a point to the ground, finds the tile or topmost tile, finds any component of a
 * type, or finds a non-tile obstacle under a sphere. Rays start 10 units up for snapping and 100
 * units up elsewhere, so anything higher than that start is not hit.
 */
using NorsaVio.Environment.Map;
using UnityEngine;

namespace NorsaVio.Helpers
{
    public static class RaycastHelper
    {
        private const int MapTilesLayer = 8;

        public static void SnapToGround(ref Vector3 pos)
        {
            var raycastAll = Physics.RaycastAll(pos + Vector3.up * 10, -Vector3.up);
            var closestPoint = Vector3.zero;
            // For a ray cast from above, the nearest hit is the highest tile surface under the
            // point. With no tile hit, closestPoint stays zero and pos.y becomes 0.
            var distance = float.MaxValue;
            
            for (int i = 0; i < raycastAll.Length; i++)
            {
                if (raycastAll[i].transform.gameObject.layer == MapTilesLayer)
                {
                    if (raycastAll[i].distance < distance)
                    {
                        distance = raycastAll[i].distance;
                        closestPoint = raycastAll[i].point;
                    }
                }
            }
            pos.y = closestPoint.y;
        }

        public static Tile GetTile(Vector3 pos)
        {
            var raycastAll = Physics.RaycastAll(pos + Vector3.up * 100, -Vector3.up);

            foreach (var t in raycastAll)
            {
                if (t.transform.gameObject.layer == MapTilesLayer)
                    return t.transform.GetComponentInParent<Tile>();
            }
            return null;
        }

        public static Tile GetTopTile(Vector3 pos)
        {
            var raycastAll = Physics.RaycastAll(pos + Vector3.up * 100, -Vector3.up);
            var maxHeight = float.MinValue;
            Tile tileTop = null;

            foreach (var t in raycastAll)
            {
                if (t.transform.gameObject.layer == MapTilesLayer)
                {
                    var tile = t.transform.GetComponentInParent<Tile>();
                    // Compares hit heights rather than distances, so the highest tile-layer hit
                    // wins whatever the order of the hits.
                    if (maxHeight < t.point.y)
                    {
                        maxHeight = t.point.y;
                        tileTop = tile;
                    }
                }
            }
            return tileTop;
        }

        public static T GetObject<T>(this Vector3 position) where T : class
        {
            var raycastAll = Physics.RaycastAll(position + Vector3.up * 100, -Vector3.up);

            foreach (var t in raycastAll)
            {
                // There is no layer filter here: the first collider in hit order that carries T is
                // returned, tiles included, and default(T) is null since T is a class.
                t.collider.TryGetComponent<T>(out T component);
                if (component != null)
                    return component;
            }

            return default(T);
        }

        public static GameObject HittingObstacle(Vector3 position, float radiusSphere)
        {
            var result = Physics.SphereCast(position + Vector3.up * 100, radiusSphere,
                -Vector3.up, out RaycastHit hitInfo);

            // SphereCast reports only its first hit, so a tile lying above an obstacle hides it
            // and the result is null.
            if (result && hitInfo.transform.gameObject.layer != MapTilesLayer)
                return hitInfo.collider.gameObject;
            
            return null;
        }
    }
}
