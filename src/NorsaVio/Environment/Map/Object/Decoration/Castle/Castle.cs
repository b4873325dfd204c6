/*
 * Decoration with no added members; visibility comes from MapObjectBase.
 */
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Decoration.Castle
{
    public class Castle : MapObjectBase
    {
    }
}
