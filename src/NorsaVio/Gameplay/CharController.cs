/*
 * Moves one character toward a target point each frame, snapping it to the ground, turning it
 * gradually toward the target and blending an animator speed value between walking and running. A
 * caller sets a target with an action. When Update finds the character within that action's
 * stopping distance, it plays the matching animation, raises TargetReached if asked to, and then
 * calls Stop, which re-targets the current position with no action. Entering the trigger of
 * another IObstacle raises HitObstacle with a ground-snapped point two units away from it. While
 * running with an action, accumulated run time raises MaxRunReached each time it reaches the
 * limit.
 */
using System;
using NorsaVio.Environment;
using NorsaVio.Gameplay;
using NorsaVio.Helpers;
using UnityEngine;
using Zenject;
using Debug = UnityEngine.Debug;

namespace NorsaVio.Gameplay
{
    /// <summary>
    /// Implementing IObstacle makes other characters count this one in their own OnTriggerEnter
    /// checks, so two characters that touch both raise HitObstacle.
    /// </summary>
    public class CharController : MonoBehaviour, IObstacle
    {
        public event Action<TargetAction, Vector3> TargetReached;
        public event Action<Vector3> HitObstacle;
        public event Action MaxRunReached;
        public TargetAction CurrentAction { get; private set; }
        public bool Run { get; set; }
        public string Uid { get; private set; }

        public bool IsWaiting { 
            get => _isWaiting;
            set => _isWaiting = value;
        }

        [SerializeField] private float _walkSpeed = 2;
        [SerializeField] private float _runSpeed = 3.5f;
        [SerializeField] private float _turnSpeed = 15f;
        [SerializeField] private float _stoppingDistance = .5f;
        [SerializeField] private float _actionStoppingDistance = .5f;
        
        [SerializeField] private Transform rightHandSlot;
        [SerializeField] private GameObject axe;
        [SerializeField] private GameObject pickaxe;
        
        /// <summary>
        /// The hashes are computed once per instance, so the animator calls in Update need no
        /// string lookups.
        /// </summary>
        private readonly int SpeedHash = Animator.StringToHash("Speed");
        private readonly int CollectHash = Animator.StringToHash("Collect");
        private readonly int ChopHash = Animator.StringToHash("Chop");
        private readonly int MiningHash = Animator.StringToHash("Mining");

        [Inject] private OrbitCamera _camera;
        private ParticleSystem weatherEffect;
        private Animator _animator;
        private Vector3 _target;
        private CharacterLabel _label;
        private bool _isWaiting;
        private float _runTimer;
        /// <summary>
        /// Seconds of running with an action before MaxRunReached fires; SetMaxRunTime replaces it.
        /// </summary>
        private float _maxRun = 15;
        /// <summary>
        /// The animator Speed value that Update keeps in range: 0 when idle, up to 0.5 when
        /// walking, up to 1 when running.
        /// </summary>
        private float _animSpeed;
        private bool _triggerDoneCallback;
        /// <summary>
        /// This extra distance is added only to the action stopping distance. SetTarget clears it,
        /// so it must be set after SetTarget.
        /// </summary>
        private float _overrideStoppingDist;
        
        private void Awake()
        {
            _animator = GetComponent<Animator>();

            // Instantiate swaps each tool prefab reference for a copy held at the hand slot's
            // origin and hides it. ChopTree and DigOre then show or hide that copy.
            if(rightHandSlot)
            {
                if (axe)
                {
                    axe = Instantiate(axe, rightHandSlot);
                    axe.SetActive(false);
                    axe.transform.localPosition = Vector3.zero;
                    axe.transform.localRotation = Quaternion.identity;
                }

                if (pickaxe)
                {
                    pickaxe = Instantiate(pickaxe, rightHandSlot);
                    pickaxe.SetActive(false);
                    pickaxe.transform.localPosition = Vector3.zero;
                    pickaxe.transform.localRotation = Quaternion.identity;
                }
            }
        }

        public void Init()
        {
        }

        public void Active(bool value)
        {
            // Only SetData with setUserLabel creates a label, so it can be null here.
            _label?.gameObject.SetActive(value);
        }

        public void SetData(string name, string uid, bool setUserLabel)
        {
            Uid = uid;
            gameObject.name = $"User {uid}";
            if (setUserLabel)
            {
                // The label is instantiated as its own root object, not as a child, which is why
                // OnDestroy destroys it separately.
                var prefab = Resources.Load<CharacterLabel>("Prefabs/CharacterLabel");

                if (prefab != null)
                {
                    _label = GameObject.Instantiate(prefab);
                    _label.SetCharacter(this, _camera, name);
                    // The label starts hidden; Active(true) shows it.
                    _label.gameObject.SetActive(false);
                }
            }
        }

        public void SetStoppingDistance(float distance)
        {
            _stoppingDistance = distance;
        }

        private void OnDestroy()
        {
            if (_label)
                Destroy(_label.gameObject);
        }

        /// <summary>
        /// Teleports without touching the target, so Update keeps walking toward the current target
        /// from the new spot.
        /// </summary>
        public void Move(Vector3 pos)
        {
            RaycastHelper.SnapToGround(ref pos);
            transform.position = pos;
        }

        public void SetTarget(Vector3 target, TargetAction action, bool triggerDoneCallback = true)
        {
            // Clears any extra distance from the previous action so it does not carry over.
            _overrideStoppingDist = 0;
            _target = target;
            CurrentAction = action;
            _triggerDoneCallback = triggerDoneCallback;
        }

        public void Stop()
        {
            // When Update reaches a chop or dig target and calls Stop, the action is still
            // ChopTree or DigOre, so the tool and the working animation stay on. They are turned
            // off only by a later Stop made under any other action.
            if (CurrentAction != TargetAction.ChopTree && CurrentAction != TargetAction.DigOre)
            {
                ChopTree(false);
                DigOre(false);
            }
            
            // Targeting its own position with None halts movement. None never matches the arrival
            // check, so no callback fires.
            SetTarget(transform.position, TargetAction.None);
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.GetComponent<IObstacle>() == null)
            {
                return;                
            }
            
            // For example, self at (1,0,0) and the other at the origin give a direction of (2,0,0)
            // and a point of (3,0,0) before ground snapping.
            var toDir = (transform.position - other.transform.position).normalized * 2;
            var cachedPosition = transform.position + toDir;
            RaycastHelper.SnapToGround(ref cachedPosition);
            HitObstacle?.Invoke(cachedPosition);
        }
        
        private void ChopTree(bool state)
        {
            if (axe)
                axe.SetActive(state);

            _isWaiting = false;
            _animator.SetBool(ChopHash, state);
        }
        
        private void DigOre(bool state)
        {
            if (pickaxe)
                pickaxe.SetActive(state);
            
            _isWaiting = false;
            _animator.SetBool(MiningHash, state);
        }

        public void SetMaxRunTime(float time)
        {
            _maxRun = time;
        }

        public void OverrideStoppingDist(float dist)
        {
            _overrideStoppingDist = dist;
        }

        private void Update()
        {
            // This is a full 3D distance, so a height difference between the character and the
            // target counts too.
            float distance = Vector3.Distance(transform.position, _target);
            
            // Move uses _stoppingDistance; the other actions use _actionStoppingDistance plus the
            // override, for example 0.5 + 1.5 = 2.
            if ((CurrentAction == TargetAction.Move && distance < _stoppingDistance) ||
                ((CurrentAction == TargetAction.TakeItem ||
                  CurrentAction == TargetAction.ChopTree || 
                  CurrentAction == TargetAction.DigOre
                ) && distance < _actionStoppingDistance + _overrideStoppingDist))
            {
                // Only the yaw is set, facing the item. If the character stands exactly on the
                // target, the direction is zero and the yaw becomes 0.
                if (CurrentAction == TargetAction.TakeItem)
                {
                    var dirToTarget = (_target - transform.position).normalized;
                    var r = Quaternion.identity;

                    if (dirToTarget != Vector3.zero)
                        r = Quaternion.LookRotation(dirToTarget);

                    var eulerAngles = transform.eulerAngles;
                    eulerAngles.y = r.eulerAngles.y;
                    transform.eulerAngles = eulerAngles;
                    _isWaiting = false;

                    _animator.SetTrigger(CollectHash);
                } 
                else if (CurrentAction == TargetAction.ChopTree)
                {
                    ChopTree(true);
                }
                else if (CurrentAction == TargetAction.DigOre)
                {
                    DigOre(true);
                }
                
                // The callback runs before Stop, so listeners still receive the reached action.
                // Stop then sets the action to None, and the branch below starts slowing the
                // animation in this same frame.
                if (_triggerDoneCallback)
                    TargetReached?.Invoke(CurrentAction, _target);
                
                Stop();
            }

            if (CurrentAction != TargetAction.None)
            {
                var moveSpeed = Run ? _runSpeed : _walkSpeed;
                
                // Running lifts the speed to at least 0.5 at once and then raises it by delta time
                // up to 1. Walking raises it up to 0.5, and a run value above 0.5 drops straight
                // to 0.5.
                if (Run)
                {
                    if (_animSpeed < .5f)
                        _animSpeed = .5f;
                    
                    if (_animSpeed < 1)
                        _animSpeed += MyTime.DeltaTime;

                    if (_animSpeed > 1)
                        _animSpeed = 1;
                }
                else
                {
                    if (_animSpeed < .5f)
                        _animSpeed += MyTime.DeltaTime;

                    if (_animSpeed > .5f)
                        _animSpeed = .5f;
                }

                _isWaiting = false;
                _animator.SetFloat(SpeedHash, _animSpeed);
            
                // MoveTowards never passes the target, so the step is at most speed times delta
                // time.
                var pos = Vector3.MoveTowards(transform.position, _target,
                    moveSpeed * MyTime.DeltaTime);
                RaycastHelper.SnapToGround(ref pos);
                transform.position = pos;
                var dirToTarget = (_target - transform.position).normalized;
                var r = Quaternion.identity;

                if (dirToTarget != Vector3.zero)
                    r = Quaternion.LookRotation(dirToTarget);

                // Each frame closes a fraction of the remaining turn equal to delta time times
                // _turnSpeed, for example 0.02 × 15 = 0.3. Only the yaw is copied, which keeps the
                // character upright.
                var slerp = Quaternion.Lerp(transform.rotation, r,
                    MyTime.DeltaTime * _turnSpeed);
                var euler = transform.eulerAngles;
                euler.y = slerp.eulerAngles.y;
                transform.eulerAngles = euler;

                if (Run)
                {
                    // The timer resets only when it reaches the limit. It is not cleared when
                    // running stops, so several run periods can add up to one MaxRunReached.
                    _runTimer += MyTime.DeltaTime;

                    if (_runTimer >= _maxRun)
                    {
                        _runTimer = 0;
                        MaxRunReached?.Invoke();
                    }
                }
            }
            else
            {
                if (_animSpeed > 0)
                {
                    // Slowing down first caps the speed at walking level and then lowers it by 1.5
                    // per second, so 0.5 reaches 0 in about a third of a second.
                    if(_animSpeed > 0.5f) 
                        _animSpeed = 0.5f;
                    _animSpeed -= MyTime.DeltaTime * 1.5f;
                    if (_animSpeed < 0)
                        _animSpeed = 0;

                    _animator.SetFloat(SpeedHash, _animSpeed);
                }
            }
        }

        /// <summary>
        /// Zenject placeholder factory whose Create takes race, account level and male flag, the
        /// same arguments as CharacterFactory.Create.
        /// </summary>
        public class Factory : Factory<int, int, bool, CharController>
        {}
    }
}
