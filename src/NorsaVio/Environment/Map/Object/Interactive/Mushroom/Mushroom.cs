/*
 * Interactive object type with no members beyond ObjectInteractive.
 */
namespace NorsaVio.Environment.Map.Object.Interactive.Mushroom
{
    public class Mushroom : ObjectInteractive
    {
    }
}
