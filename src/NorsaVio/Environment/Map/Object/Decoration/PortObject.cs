/*
 * Decoration with no added members; visibility comes from MapObjectBase.
 */
namespace NorsaVio.Environment.Map.Object.Decoration
{
    public class PortObject : MapObjectBase
    {
    }
}
