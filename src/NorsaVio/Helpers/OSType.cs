/*
 * Platform kinds, with Unk as the default value 0, followed by Editor, Windows, Android and Ios.
 */
using UnityEngine;
using static UnityEngine.Application;
using static System.IO.Path;
using static System.IO.Directory;
using static System.IO.File;
using static UnityEngine.Debug;

namespace NorsaVio.Helpers
{
    public enum OSType
    {
        Unk,
        Editor,
        Windows,
        Android,
        Ios
    }
}
