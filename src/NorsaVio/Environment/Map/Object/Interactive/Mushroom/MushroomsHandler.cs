/*
 * Object handler for mushrooms, with no behaviour added.
 */
namespace NorsaVio.Environment.Map.Object.Interactive.Mushroom
{
    public class MushroomsHandler : ObjectHandler<Mushroom>
    {
    }
}
