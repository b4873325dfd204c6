/*
 * Lifts a dragon character's root bone while it runs toward a target and forces the jaw to its
 * closed angle. LateUpdate runs after animation, so these bone values override what the animator
 * wrote this frame.
 */
using UnityEngine;

namespace NorsaVio.Gameplay
{
    [RequireComponent(typeof(CharController))]
    public class DragonCharVisualModificator : MonoBehaviour
    {
        [SerializeField] private Transform _rootBone;
        [SerializeField] private Transform _jawBone;
        
        [SerializeField] private float _flyHeight = 2f;
        
        private Vector3 _baseRootBonePos;
        private CharController _charController;
        [SerializeField] private float _jawClosed;
        [SerializeField] private float _jawOpen;

        void Start()
        {
            _charController = GetComponent<CharController>();
            // The rest position is captured once. The raised position is always computed from it,
            // so the lift does not build up over frames.
            _baseRootBonePos = _rootBone.transform.localPosition;
        }

        void LateUpdate()
        {
            if (_charController.Run && _charController.CurrentAction != TargetAction.None)
            {
                _rootBone.transform.localPosition = new Vector3(
                    _baseRootBonePos.x, _baseRootBonePos.y + _flyHeight, _baseRootBonePos.z);
            }
            
            // The jaw's z angle is set every frame, so any jaw motion from animation is replaced
            // with the closed angle.
            _jawBone.localEulerAngles = new Vector3(0, 0, _jawClosed);
        }
    }
}
