/*
 * Loads two map-object tables from JSON under Application.dataPath at Start, lets callers blank
 * out the entries that lie on a given tile, and writes both tables back to the same files on
 * destroy. Start also registers the instance in ManagerUpdateMap.UpdateMapObjects, so
 * DeleteByTilePosition works only after Start has loaded the data. Each table is indexed [x
 * cell][z cell] to a chunk whose entries hold x and z as strings at positions 0 and 1.
 */
using System.IO;
using System.Globalization;
using UnityEngine;
using Newtonsoft.Json;


namespace NorsaVio.MapUpdateGenerator
{
    public class UpdateMapObjects : MonoBehaviour
    {
        [SerializeField] private string _nameJsonObjects = "items_0.json";
        [SerializeField] private string _nameJsonMushrooms = "mushrooms.json";

        private string _pathJson = "/Content/MapData/";
        private string[][][][] _objects;
        private string[][][][] _mushrooms;

        private NumberFormatInfo _numberFormat = new CultureInfo("en-US").NumberFormat;
    
        private void Start()
        {
            ParseJson();
            ManagerUpdateMap.UpdateMapObjects = this;
        }

        private void ParseJson()
        {
            var jsonObjects = File.ReadAllText(Application.dataPath + _pathJson + _nameJsonObjects);
            var jsonMushrooms = File.ReadAllText(Application.dataPath + _pathJson + _nameJsonMushrooms);

            _objects = JsonConvert.DeserializeObject<string[][][][]>(jsonObjects);
            _mushrooms = JsonConvert.DeserializeObject<string[][][][]>(jsonMushrooms);
        }

        public void DeleteByTilePosition(float x, float z)
        {
            // World coordinates map to 25-unit cells: x = 12.5 gives (12.5 + 2502.5) / 25 = 100.6,
            // cast to index 100. A position outside the tables' range throws
            // IndexOutOfRangeException.
            var indexX = (int)((x + 2502.5f) / 25f);
            var indexZ = (int)((z + 2502.5f) / 25f);

            DeleteObjects(_objects[indexX][indexZ], x, z);
            DeleteObjects(_mushrooms[indexX][indexZ], x, z);
        }

        private void DeleteObjects(string[][] chunk, float tileX, float tileZ)
        {
            if (chunk == null)
                return;
        
            for (int i = 0; i < chunk.Length; i++)
            {
                if (chunk[i] != null)
                {
                    var px = float.Parse(chunk[i][0], _numberFormat);
                    var pz = float.Parse(chunk[i][1], _numberFormat);
                
                    if (OnTile(tileX, tileZ, px, pz))
                    {
                        Debug.Log($"Delete JSON object x: {chunk[i][0]} z: {chunk[i][1]}");
                        // Entries are nulled rather than removed, so the other indices stay in
                        // place. The nulls are saved as JSON null and skipped on later loads by
                        // the check above.
                        chunk[i] = null;
                    }
                }
            }
        }
        
        private bool OnTile(float tileX, float tileZ, float x, float z)
        {
            // Tests an inclusive ±2.5 square around the tile centre. A tile at (10, 10) takes x
            // and z from 7.5 to 12.5, so a point on a shared edge matches both neighbours.
            var left = tileX - 2.5f;
            var right = tileX + 2.5f;
            var top = tileZ - 2.5f;
            var bottom = tileZ + 2.5f;
            return x >= left && x <= right && z >= top && z <= bottom;
        }

        /// <summary>
        /// Saving on destroy persists every deletion made during the session back into the same
        /// files it loaded from. Files are written only when both were loaded.
        /// </summary>
        private void OnDestroy()
        {
            if (_objects != null && _mushrooms != null)
            {
                SaveJson();
            }
        }

        private void SaveJson()
        {
            var jsonObjects = JsonConvert.SerializeObject(_objects);
            var jsonMushrooms = JsonConvert.SerializeObject(_mushrooms);

            // FileMode.Create replaces any existing file, so the saved table overwrites the one
            // loaded at Start.
            using (FileStream fs = new FileStream(Application.dataPath + _pathJson + _nameJsonObjects, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.Write(jsonObjects);
            }
            
            using (FileStream fs = new FileStream(Application.dataPath + _pathJson + _nameJsonMushrooms, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(fs))
            {
                writer.Write(jsonMushrooms);
            }
        }
    }
}
