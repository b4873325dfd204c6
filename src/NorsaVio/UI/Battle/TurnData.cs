/*
 * Holds one turn's choices as four flag arrays for left-hand and right-hand hits and blocks; the
 * arrays are stored as given.
 */
namespace NorsaVio.UI.Battle
{
    public class TurnData
    {
        public readonly bool[] LeftHit;
        public readonly bool[] RightHit;
        public readonly bool[] LeftBlock;
        public readonly bool[] RightBlock;

        public TurnData(bool[] leftHit, bool[] rightHit, bool[] leftBlock, bool[] rightBlock)
        {
            LeftHit = leftHit;
            RightHit = rightHit;
            LeftBlock = leftBlock;
            RightBlock = rightBlock;
        }
    }
}
