/*
 * Animates a closed-bolt rifle's lifter, bolt, bolt handle and hammer from the bolt's Z between
 * its forward and rear stops, and also times when the magazine's proxy rounds show. Each Update
 * maps that Z to 0..1 and splits it into a handle-rotation phase and a bolt-translation phase. It
 * cocks the hammer once per rearward cycle and plays the slide-back sound when the bolt reaches
 * the rear. Reaching the exact rear stop raises the lifter and arms the proxy hide. Reaching the
 * exact forward stop lowers the lifter, and the proxies show again when that lowering ends.
 */
using UnityEngine;
using FistVR;

namespace GarlaTro.VetterliCyclone {
    public class VetterliCycloneLifter : MonoBehaviour
    {
        [Header("References")]
        public ClosedBoltWeapon rifle;
        public Transform lifterTransform;
        public FVRFireArmMagazine magazine;

        [Header("Lifter")]
        public Vector3 downPosition;
        public Vector3 upPosition;

        [Header("Bolt")]
        public ClosedBolt bolt;
        public Transform boltTransform;
        public Vector3 boltForwardPos;
        public Vector3 boltRearPos;
        public Transform boltHandle;
        public Vector3 boltHandleForwardRot;
        public Vector3 boltHandleRearRot;

        [Header("Hammer")]
        public Transform hammer;
        public Vector3 hammerForwardPos;
        public Vector3 hammerBackPos;

        [Header("Bolt Action Timing")]
        [Range(0f, 0.1f)]
        public float boltDeadzone = 0.05f;
        
        [Tooltip("How fast the lifter moves up and down")]
        public float liftSpeed = 5f;
        
        [Header("Audio")]
        [Tooltip("Set to true to use the weapon's built-in bolt sounds")]
        public bool useWeaponAudio = true;
        
        /// <summary>
        /// Fraction of bolt travel spent turning the handle before the bolt visual moves back; it
        /// is used as a divisor, so it must stay above zero.
        /// </summary>
        [Range(0f, 1f)]
        public float rotationPhaseEnd = 0.2f;

        [Header("Proxy Hide Timing")]
        public float proxyHideTravel = 0.005f;

        private bool _shouldHammerBeCocked = false;
        private bool _hasCockedThisCycle = false;
        private bool _hasReachedMaxRotation = false;
        private float _boltLerpAtMaxRotation = 0f;
        private bool _isBoltMovingBack = false;
        
        /// <summary>
        /// _waitingToHideProxy is armed at the rear stop and _rearBoltZ holds the Z there;
        /// _proxyHiddenSinceRearToForward limits the hide to once per trip until the lifter
        /// finishes lowering.
        /// </summary>
        private bool _waitingToHideProxy = false;
        private float _rearBoltZ = 0f;
        private bool _isLifterUp = false;
        private bool _isLifterMoving = false;
        private float _lifterLerpTime = 0f;
        private bool _wasBoltFullyBack = false;
        private float _lastBoltHandleRot = 0f;
        private bool _proxyHiddenSinceRearToForward = false;
        
        // Track bolt state to detect different scenarios
        private ClosedBolt.BoltPos _lastBoltPos = ClosedBolt.BoltPos.Forward;
        private bool _wasBoltAtRearPosition = false;

        void Start()
        {
            if (rifle == null)
            {
                rifle = GetComponentInParent<ClosedBoltWeapon>();
                if (rifle == null || rifle.Bolt == null)
                {
                    enabled = false;
                    return;
                }
            }

            // A bolt left unassigned is the rifle's own.
            if (bolt == null)
                bolt = rifle.Bolt;

            if (lifterTransform == null)
            {
                enabled = false;
                return;
            }

            if (lifterTransform != null)
            {
                lifterTransform.localPosition = downPosition;
            }

            if (boltTransform != null)
            {
                boltTransform.localPosition = boltForwardPos;
            }
            
            // Seeded from the starting bolt position, so a bolt that begins at the rear does not
            // play the slide-back sound on the first frame.
            _wasBoltFullyBack = Mathf.Abs(bolt.m_boltZ_current - bolt.m_boltZ_rear) < boltDeadzone;
        }

        void Update()
        {
            if (rifle == null || bolt == null || lifterTransform == null || boltTransform == null)
                return;

            float curBoltZ = bolt.m_boltZ_current;
            float curZLerp = Mathf.InverseLerp(bolt.m_boltZ_forward, bolt.m_boltZ_rear, curBoltZ);
            float rotationLerp = Mathf.Clamp01(curZLerp / rotationPhaseEnd);

            // Update bolt handle visual
            if (boltHandle != null)
                boltHandle.localEulerAngles = Vector3.Lerp(boltHandleForwardRot, boltHandleRearRot, rotationLerp);

            // Update bolt position visual
            if (rotationLerp >= 1f)
            {
                // Example with rotationPhaseEnd 0.2: curZLerp 0.1 gives a half-turned handle with
                // the bolt still forward, and curZLerp 0.6 gives a full turn and translation (0.6
                // - 0.2) / 0.8 = 0.5.
                float translationLerp = (curZLerp - rotationPhaseEnd) / (1f - rotationPhaseEnd);
                translationLerp = Mathf.Clamp01(translationLerp);
                boltTransform.localPosition = Vector3.Lerp(boltForwardPos, boltRearPos, translationLerp);
            }
            else
            {
                boltTransform.localPosition = boltForwardPos;
            }

            // Last frame's rotation, so the 0.95 crossing below fires on one frame only.
            float previousHandleRot = _lastBoltHandleRot;
            _lastBoltHandleRot = rotationLerp;

            bool isFullyForward = Mathf.Abs(curBoltZ - bolt.m_boltZ_forward) < boltDeadzone;
            bool isFullyBack = Mathf.Abs(curBoltZ - bolt.m_boltZ_rear) < boltDeadzone;

            // Fires on the frame the bolt enters the rear deadzone, not while it stays there.
            if (useWeaponAudio && rifle != null && !_wasBoltFullyBack)
            {
                if (isFullyBack)
                {
                    rifle.PlayAudioEvent(FirearmAudioEventType.BoltSlideBack, 1f);
                }
            }
            
            bool reachedMaxRotation = rotationLerp >= 0.95f && previousHandleRot < 0.95f;
            
            // The rifle's cocked flag is private, so it is read by reflection, and CockHammer is
            // called only if the flag is still false.
            if (reachedMaxRotation && rifle != null && !_hasCockedThisCycle)
            {
                _shouldHammerBeCocked = true;
                _hasCockedThisCycle = true;
                
                var fieldInfo = rifle.GetType().GetField("m_isHammerCocked", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (fieldInfo != null && !(bool)fieldInfo.GetValue(rifle))
                {
                    rifle.CockHammer(false);
                }
            }
            else if (isFullyForward)
            {
                // Back at the forward stop the cycle ends, so the next rearward stroke may cock
                // the hammer again.
                _shouldHammerBeCocked = false;
                _hasCockedThisCycle = false;
                _hasReachedMaxRotation = false;
                _isBoltMovingBack = false;
            }

            _wasBoltFullyBack = isFullyBack;
            
            if (hammer != null)
            {
                // The hammer shows back during the cycle and at the rear; otherwise it mirrors the
                // private cocked flag, and it stays put if that field cannot be found.
                if (_shouldHammerBeCocked || isFullyBack)
                {
                    hammer.localPosition = hammerBackPos;
                }
                else if (rifle != null)
                {
                    var fieldInfo = rifle.GetType().GetField("m_isHammerCocked", 
                        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    if (fieldInfo != null)
                    {
                        bool hammerCocked = (bool)fieldInfo.GetValue(rifle);
                        hammer.localPosition = hammerCocked ? hammerBackPos : hammerForwardPos;
                    }
                }
            }

            // Proxy hide/show timing
            bool atRear = Mathf.Abs(curBoltZ - bolt.m_boltZ_rear) < 0.0001f;
            bool atForward = Mathf.Abs(curBoltZ - bolt.m_boltZ_forward) < 0.0001f;

            // The lifter and proxy logic use the exact stops, within 0.0001, rather than
            // boltDeadzone.
            if (atRear)
            {
                _waitingToHideProxy = true;
                _rearBoltZ = curBoltZ;
            }

            // Example: a rear Z of -0.1 with proxyHideTravel 0.005 hides the proxies once Z passes
            // -0.095; touching the rear again before the lowering ends does not hide them twice.
            if (_waitingToHideProxy && (curBoltZ - _rearBoltZ) > proxyHideTravel && magazine != null && !_proxyHiddenSinceRearToForward)
            {
                magazine.HideAllProxies = true;
                magazine.UpdateBulletDisplay();
                _proxyHiddenSinceRearToForward = true;
                _waitingToHideProxy = false;
            }

            // A move starts only from rest, so a stop reached mid-move is ignored; if a raise ends
            // with the bolt at the forward stop, the lowering begins on the next frame.
            if (atRear && !_isLifterUp && !_isLifterMoving)
            {
                _isLifterMoving = true;
                _lifterLerpTime = 0f;
            }
            else if (atForward && _isLifterUp && !_isLifterMoving)
            {
                _isLifterMoving = true;
                _lifterLerpTime = 0f;
            }

            if (_isLifterMoving)
            {
                _lifterLerpTime += Time.deltaTime * liftSpeed;
                float lerp = Mathf.Clamp01(_lifterLerpTime);

                // The direction follows the end being left, and _isLifterUp flips only when a move
                // completes.
                if (!_isLifterUp)
                {
                    lifterTransform.localPosition = Vector3.Lerp(downPosition, upPosition, lerp);
                    
                    if (lerp >= 1f)
                    {
                        _isLifterUp = true;
                        _isLifterMoving = false;
                    }
                }
                else
                {
                    lifterTransform.localPosition = Vector3.Lerp(upPosition, downPosition, lerp);
                    
                    if (lerp >= 1f)
                    {
                        _isLifterUp = false;
                        _isLifterMoving = false;

                        // Proxies come back only if this trip hid them, and any pending hide is
                        // cancelled.
                        if (magazine != null && _proxyHiddenSinceRearToForward)
                        {
                            magazine.HideAllProxies = false;
                            magazine.UpdateBulletDisplay();
                            _proxyHiddenSinceRearToForward = false;
                        }
                        
                        _waitingToHideProxy = false;
                    }
                }
            }
            else
            {
                if (_isLifterUp)
                {
                    lifterTransform.localPosition = upPosition;
                }
                else
                {
                    lifterTransform.localPosition = downPosition;
                }
            }
            
            _lastBoltPos = bolt.CurPos;
            _wasBoltAtRearPosition = atRear;
        }
    }
}
