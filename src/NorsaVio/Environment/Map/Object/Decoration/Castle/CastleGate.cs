/*
 * Component with no members, adding no behaviour to its GameObject.
 */
using UnityEngine;

namespace NorsaVio.Environment.Map.Object.Decoration.Castle
{
    public class CastleGate : MonoBehaviour
    {
    }
}
