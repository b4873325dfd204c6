/*
 * Sets up a mountain built from Tile children. Init merges their renderer bounds, lifts the object
 * to the merged height and adds a trigger BoxCollider of the same size. While reqClean is set,
 * Update regularly hides other Tile objects under the mountain's footprint. Init must run before
 * reqClean is set, because the cleanup reads the BoxCollider that Init adds.
 */
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Decoration.Mountain
{
    public class Mountain : MapObjectBase
    {
        private Bounds _bounds;
        private float _updTs;
        public bool reqClean;

        public void Init(Vector3 pos)
        {
            var tiles = GetComponentsInChildren<Tile>();
            _bounds = new Bounds();
            foreach (var tile in tiles)
            {
                var meshRenderer = tile.GetComponentInChildren<MeshRenderer>();
                _bounds.Encapsulate(meshRenderer.bounds);
            }

            // The height of the merged bounds becomes the y position. For example, pos (100, 0,
            // 50) with bounds 12 high ends at y 12.01 to 12.06, after the small random lift below.
            pos.y = _bounds.size.y;
            transform.position = pos + Vector3.up * Random.Range(0.01f, 0.06f);
            var boxCollider = gameObject.AddComponent<BoxCollider>();
            boxCollider.center = _bounds.center - Vector3.up * 3f;
            boxCollider.size = _bounds.size;
            boxCollider.isTrigger = true;
        }

        private void Update()
        {
            UpdateObject();
        }

        private void UpdateObject()
        {
            if (!reqClean)
                return;

            // Limits the overlap query to at most once every 0.2 seconds of game time.
            if (Time.time - _updTs < 0.2f)
                return;

            _updTs = Time.time;

            var center = transform.TransformPoint(GetComponent<BoxCollider>().center - Vector3.up * 3f);
            // OverlapBox takes half extents, so 0.35 gives a box 70 percent of the collider's
            // width and depth, and a y of 100 makes it 200 units tall.
            var size = GetComponent<BoxCollider>().size * 0.35f;
            size.y = 100f;
            var objects = Physics.OverlapBox(center, size);
            foreach (var item in objects)
            {
                // Skips colliders in this mountain's own hierarchy, so its own tiles stay visible.
                if (item.transform.root == transform)
                    continue;

                var tile = item.GetComponentInParent<Tile>();
                if (tile)
                    tile.gameObject.SetActive(false);
            }
        }

        public void Remove()
        {
            Destroy(gameObject);
        }
    }
}
