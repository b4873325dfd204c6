/*
 * Interactive object type with no members beyond ObjectInteractive.
 */
namespace NorsaVio.Environment.Map.Object.Interactive.Chest
{
    public class Chest : ObjectInteractive
    {
    }
}
