using UnityEngine;
using System.Reflection;
using FistVR;

namespace GarlaTro.VetterliCyclone
{
    public class VetterliCycloneLifter : MonoBehaviour
    {
        [Header("References")]
        public ClosedBoltWeapon rifle; // The Vetterli rifle
        public Transform lifterTransform; // The lifter mesh to animate
        public FVRFireArmMagazine magazine; // The magazine to hide/show bullets

        [Header("Lifter")]
        public Vector3 downPosition;     // Lifter's position when lowered
        public Vector3 upPosition;       // Lifter's position when raised
        private bool _waitingToHideProxy = false;
        private float _rearBoltZ = 0f;

        [Header("Bolt")]
        public ClosedBolt bolt;          // The bolt object (for position references)
        public Transform boltTransform;  // The bolt mesh to move and rotate
        public Vector3 boltForwardPos;
        public Vector3 boltRearPos;
        public Transform boltHandle;
        public Vector3 boltHandleForwardRot;
        public Vector3 boltHandleRearRot;

        [Header("Hammer")]
        public Transform hammer;          // The hammer to rotate
        public Vector3 hammerForwardPos;  // Position when hammer is forward (uncocked)
        public Vector3 hammerBackPos;     // Position when hammer is back (cocked)

        private bool _shouldHammerBeCocked = false;
        private bool _hasCockedThisCycle = false;
        private bool _hasReachedMaxRotation = false;
        private float _boltLerpAtMaxRotation = 0f;
        private bool _isBoltMovingBack = false;

        [Range(0, 0.1f)]
        public float boltDeadzone = 0.05f; // Deadzone for bolt position checks

        [Tooltip("How fast the lifter moves up and down")]
        public float liftSpeed = 5f;

        [Header("Audio")]
        [Tooltip("Set to true to use the weapon's built-in bolt sounds")]
        public bool useWeaponAudio = true;

        [Range(0, 1)]
        public float rotationPhaseEnd = 0.2f;
        
        private bool _isLifterUp = false;
        private bool _isLifterMoving = false;
        private float _lifterLerpTime = 0f;
        [Header("Proxy Hide Timing")]
        public float proxyHideTravel = 0.005f; // Amount of bolt travel before hiding a round (0.005 = 0.5% of full rearward travel)
        private bool _wasBoltFullyBack = false;
        private float _lastBoltHandleRot = 0f;
        private bool _proxyHiddenSinceRearToForward = false;
        private ClosedBolt.BoltPos _lastBoltPos = ClosedBolt.BoltPos.Forward;
        private bool _wasBoltAtRearPosition = false;

        private void Start()
        {
            if (rifle == null)
            {
                rifle = GetComponentInParent<ClosedBoltWeapon>();
                // The Cyclone lifter needs a rifle with a bolt; without one, or without a lifter
                // transform, the component turns itself off.
                if (rifle == null || rifle.Bolt == null)
                {
                    enabled = false;
                    return;
                }
            }
            // A bolt left unassigned is the rifle's own.
            if (bolt == null) bolt = rifle.Bolt;
            if (lifterTransform == null)
            {
                enabled = false;
                return;
            }
            // Initialize lifter position
            if (lifterTransform != null)
            {
                lifterTransform.localPosition = downPosition;
            }
            // Initialize bolt position and rotation
            if (boltTransform != null)
            {
                boltTransform.localPosition = boltForwardPos;
            }
            // Seeds the previous-frame flag so a bolt already at the rear on load does not play
            // the slide-back sound.
            _wasBoltFullyBack = Mathf.Abs(bolt.m_boltZ_current - bolt.m_boltZ_rear) < boltDeadzone;
        }

        private void Update()
        {
            if (rifle == null || bolt == null || lifterTransform == null || boltTransform == null) return;

            // --- Bolt/Handle/Audio Logic (Mimic PistonBoltDriver) ---
            float boltZ = bolt.m_boltZ_current;
            // Calculate boltLerp for handle logic
            float boltLerp = Mathf.InverseLerp(bolt.m_boltZ_forward, bolt.m_boltZ_rear, boltZ);
            // rotationPhaseEnd splits the bolt travel: with 0.2, the first 20% of boltLerp rotates
            // the handle and the rest moves the bolt. At boltLerp 0.1, rotPhase is 0.5.
            float rotPhase = Mathf.Clamp01(boltLerp / rotationPhaseEnd);

            // Set bolt handle rotation interpolation
            boltHandle.localEulerAngles = Vector3.Lerp(boltHandleForwardRot, boltHandleRearRot, rotPhase);

            // Set bolt position: forward -> rotate handle -> then translate to rear
            if (rotPhase >= 1f)
            {
                // Calculate how far through the translation phase we are
                float translationProgress = (boltLerp - rotationPhaseEnd) / (1f - rotationPhaseEnd);
                // Example with rotationPhaseEnd 0.2: boltLerp 0.6 gives (0.6 - 0.2) / 0.8 = 0.5 of
                // the way from forward to rear.
                translationProgress = Mathf.Clamp01(translationProgress);
                boltTransform.localPosition = Vector3.Lerp(boltForwardPos, boltRearPos, translationProgress);
            }
            else
            {
                // Rotation phase - keep bolt at forward position
                boltTransform.localPosition = boltForwardPos;
            }

            // Store for next frame's rotation check; the check below compares with the previous frame's
            float previousHandleRot = _lastBoltHandleRot;
            _lastBoltHandleRot = rotPhase;

            // --- Audio Logic: Play weapon audio on new press at locked-back ---
            bool boltIsFullyForward = Mathf.Abs(boltZ - bolt.m_boltZ_forward) < boltDeadzone;
            bool boltIsFullyBack = Mathf.Abs(boltZ - bolt.m_boltZ_rear) < boltDeadzone;
            // The sound plays only on the frame the bolt arrives within the deadzone of the rear,
            // not on every frame it stays there.
            if (useWeaponAudio && rifle != null && !_wasBoltFullyBack)
            {
                if (boltIsFullyBack)
                {
                    rifle.PlayAudioEvent(FirearmAudioEventType.BoltSlideBack, 1f); // bolt open/lifter up
                }
                // Do NOT play sound on every rear->forward transition
            }

            // --- Hammer Cocking Logic ---
            // Trigger hammer cocking when the handle completes its rotation
            bool reachedMaxRotation = rotPhase >= 0.95f && previousHandleRot < 0.95f;
            if (reachedMaxRotation && rifle != null && !_hasCockedThisCycle)
            {
                _shouldHammerBeCocked = true;
                _hasCockedThisCycle = true;

                // Call CockHammer once if not already cocked (private field, so use reflection)
                var isHammerCockedField = rifle.GetType().GetField("m_isHammerCocked", BindingFlags.NonPublic | BindingFlags.Instance);
                if (isHammerCockedField != null && !(bool)isHammerCockedField.GetValue(rifle))
                {
                    rifle.CockHammer(false);
                }
            }
            else if (boltIsFullyForward)
            {
                _shouldHammerBeCocked = false;
                _hasCockedThisCycle = false;
                _hasReachedMaxRotation = false;
                _isBoltMovingBack = false;
            }
            _wasBoltFullyBack = boltIsFullyBack;

            // --- Hammer Animation ---
            if (hammer != null)
            {
                // Control hammer based on our cocking logic OR if bolt is fully back
                if (_shouldHammerBeCocked || boltIsFullyBack)
                {
                    hammer.localPosition = hammerBackPos;
                }
                else
                {
                    // Check if rifle hammer is cocked to show intermediate position
                    if (rifle != null)
                    {
                        var isHammerCockedField = rifle.GetType().GetField("m_isHammerCocked", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (isHammerCockedField != null)
                        {
                            bool isHammerCocked = (bool)isHammerCockedField.GetValue(rifle);
                            if (isHammerCocked)
                            {
                                // Hammer is cocked but handle has moved forward - show back position
                                hammer.localPosition = hammerBackPos;
                            }
                            else
                            {
                                // Hammer is uncocked and bolt is not fully back - show forward position
                                hammer.localPosition = hammerForwardPos;
                            }
                        }
                    }
                }
            }

            // --- Lifter Animation ---
            // Move lifter up when bolt handle is pulled all the way back, down when bolt is forward
            bool boltIsAtRear = Mathf.Abs(boltZ - bolt.m_boltZ_rear) < 0.0001f;
            bool boltIsAtForward = Mathf.Abs(boltZ - bolt.m_boltZ_forward) < 0.0001f;

            // --- Proxy Hide/Show Logic ---
            // Start: waiting to hide proxy when leaving rear, hide after N% travel
            if (boltIsAtRear)
            {
                _waitingToHideProxy = true;
                _rearBoltZ = boltZ;
            }
            // Rounds are hidden once the bolt has moved more than proxyHideTravel away from where
            // it last rested at the rear, and only once per rear-to-forward cycle.
            if (_waitingToHideProxy && (boltZ - _rearBoltZ) > proxyHideTravel && magazine != null && !_proxyHiddenSinceRearToForward)
            {
                magazine.HideAllProxies = true;
                magazine.UpdateBulletDisplay();
                _proxyHiddenSinceRearToForward = true;
                _waitingToHideProxy = false;
            }

            // --- Proxy Show/Hide for Engage Movement ---
            bool shouldStartEngage = false;
            // The lifter starts a new move only while idle: up when the bolt is at the rear, down
            // when it is forward again.
            if (boltIsAtRear && !_isLifterUp && !_isLifterMoving)
            {
                shouldStartEngage = true; // Start engage when bolt at rear
            }
            else if (boltIsAtForward && _isLifterUp && !_isLifterMoving)
            {
                shouldStartEngage = true; // Start engage when bolt forward
            }

            if (shouldStartEngage)
            {
                _isLifterMoving = true;
                _lifterLerpTime = 0f;
            }

            // Animate lifter if moving
            if (_isLifterMoving)
            {
                // With liftSpeed 5, each lifter move takes about 0.2 s.
                _lifterLerpTime += Time.deltaTime * liftSpeed;
                float t = Mathf.Clamp01(_lifterLerpTime);
                if (!_isLifterUp)
                {
                    lifterTransform.localPosition = Vector3.Lerp(downPosition, upPosition, t);
                    if (t >= 1f)
                    {
                        _isLifterUp = true;
                        _isLifterMoving = false;
                        // DO NOT show magazine proxies here!
                    }
                }
                else
                {
                    lifterTransform.localPosition = Vector3.Lerp(upPosition, downPosition, t);
                    if (t >= 1f)
                    {
                        _isLifterUp = false;
                        _isLifterMoving = false;
                        // Show magazine proxies only at the end of the downward (chambering) animation
                        if (magazine != null && _proxyHiddenSinceRearToForward)
                        {
                            magazine.HideAllProxies = false;
                            magazine.UpdateBulletDisplay();
                            _proxyHiddenSinceRearToForward = false;
                        }
                        _waitingToHideProxy = false; // Reset for next cycle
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
            _wasBoltAtRearPosition = boltIsAtRear;
        }
    }
}
