// Namespaces that usings name but nothing is taken from.
namespace NorsaVio.Environment.Map.Object.Interactive.Tree.Provider
{
}

namespace NorsaVio.Systems.Map.MapSegments
{
}

namespace NorsaVio.Systems.Map.MapChunk
{
}

namespace NorsaVio.Controllers.Actions
{
}

namespace NorsaVio.Controllers.Player
{
}
