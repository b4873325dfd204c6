/*
 * Object handler for chests, with no behaviour added.
 */
namespace NorsaVio.Environment.Map.Object.Interactive.Chest
{
    public class ChestsHandler : ObjectHandler<Chest>
    {
    }
}
