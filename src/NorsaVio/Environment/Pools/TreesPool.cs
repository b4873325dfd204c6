/*
 * Hands out trees by type string. It pops an idle tree of that type, or else TreeFactory creates
 * one at the origin under the "TreesPool" scene object.
 */
using NorsaVio.Environment.Map.Object.Interactive.Tree;
using Zenject;

namespace NorsaVio.Environment.Pools
{
    public class TreesPool : EnvironmentObjectsPool<Tree>
    {
        [Inject] private readonly TreeFactory _factory;
        public TreesPool() : base(new UnityEngine.GameObject("TreesPool")) { }

        public override Tree GetObject(string type)
        {
            Tree tree = base.GetObject(type);
            // Unity's bool test is false for null and for destroyed objects.
            if (tree)
            {
                return tree;
            }

            tree = _factory.Create(type, UnityEngine.Vector3.zero);
            tree.transform.parent = _parentObjects.transform;
            return tree;
        }
    }
}
