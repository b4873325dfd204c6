/*
 * On start, lays out mountain entries on a jittered grid from -2400 to 2400 on x and z. It writes
 * them to mountains.txt under Application.dataPath as one "type subtype x z" line each, replacing
 * any earlier file.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace NorsaVio.Environment.Map
{
    public class MountainsGenerator : MonoBehaviour
    {
        public class MountainInfo
        {
            public int type;
            public int subtype;
            public Vector3 pos;
        }

        private void Start()
        {
            List<MountainInfo> mountains = new List<MountainInfo>();
            // Random.Range with ints excludes its maximum, so rows are 45 to 59 apart and columns
            // 40 to 59 apart. The column step is redrawn each time, so columns in different rows
            // don't line up.
            for (int i = -2400; i < 2400; i += Random.Range(45, 60))
            {
                for (int j = -2400; j < 2400; j += Random.Range(40, 60))
                {
                    var position = new Vector3(j, 0.0f, i);
                    // Subtype runs from 0 to 13, and type is 0 for every entry.
                    int subtypeIndex = Random.Range(0, 14);
                    mountains.Add(new MountainInfo { type = 0, subtype = subtypeIndex, pos = position });
                }
            }
            
            var fileStream = new FileStream(Application.dataPath + "/mountains.txt", FileMode.Create);
            var streamWriter = new StreamWriter(fileStream);
            foreach (var mountain in mountains)
            {
                streamWriter.Write($"{mountain.type} {mountain.subtype} {mountain.pos.x} {mountain.pos.z}\n");
            }
            // Disposing the writer flushes it and closes fileStream as well.
            streamWriter.Dispose();
            fileStream.Close();
            fileStream.Dispose();
        }
    }
}
