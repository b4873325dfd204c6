/*
 * Object handler for herbs, with no behaviour added.
 */
namespace NorsaVio.Environment.Map.Object.Interactive.Herb
{
    public class HerbsHandler : ObjectHandler<Herb>
    {
    }
}
