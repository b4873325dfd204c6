/*
 * Interactive object type with no members beyond ObjectInteractive.
 */
namespace NorsaVio.Environment.Map.Object.Interactive.Herb
{
    public class Herb : ObjectInteractive
    {
    }
}
