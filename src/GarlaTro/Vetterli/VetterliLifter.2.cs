/*
 * Moves a rifle's lifter between two local positions by watching the bolt handle state and bolt
 * travel each frame, and shows or hides the magazine's round proxies to match. Update first
 * records the state for change detection, then sets proxy visibility, then starts a lift or a
 * lower, and finally steps the animation. A lift starts only with the handle at Rear and travel
 * above 0.95, and a lower only at Forward below 0.05 once the lift has finished.
 */
using UnityEngine;
using FistVR;

namespace GarlaTro.Vetterli
{
    public class VetterliLifter : MonoBehaviour
    {
        [Header("References")]
        public BoltActionRifle rifle; // The Vetterli rifle
        public Transform lifterTransform; // The lifter mesh to animate
        public FVRFireArmMagazine magazine; // The magazine to hide/show bullets

        [Header("Positions")]
        public Vector3 downPosition;     // Lifter's position when lowered
        public Vector3 upPosition;       // Lifter's position when raised

        // Store last bolt state and lerp
        private BoltActionRifle_Handle.BoltActionHandleState _lastBoltState;
        /// <summary>
        /// Values from the previous frame; the start checks below run only on frames where the
        /// handle state differs or travel moved more than 0.001.
        /// </summary>
        private float _lastBoltLerp;
        
        [Header("Animation")]
        public float liftSpeed = 5f;     // How fast the lifter moves up
        public float lowerSpeed = 3f;    // How fast the lifter moves down (usually slower)

        /// <summary>
        /// _isLifted stays true for the whole lower, so no new lift can start until the lower
        /// completes.
        /// </summary>
        private bool _isLifted = false;
        private bool _isLifting = false;
        private bool _isLowering = false;
        /// <summary>
        /// Runs 0 to 1 for the current move and is left at 1 or more when a move ends, which keeps
        /// the lowering branch idle until a lower resets it.
        /// </summary>
        private float _lerpProgress = 0f;
        /// <summary>
        /// Last visibility sent to the magazine, so UpdateBulletDisplay runs only when it changes.
        /// </summary>
        private bool _magazineProxyState = false;

        private void Start()
        {
            // Get the rifle reference if not set
            if (rifle == null)
            {
                rifle = GetComponentInParent<BoltActionRifle>();
            }

            // Initialize lifter position  
            if (lifterTransform != null)
            {
                lifterTransform.localPosition = downPosition;
            }
            else
            {
                Debug.LogError("VetterliLifter: No lifter transform assigned!");
                // With no lifter there is nothing to animate, so the component turns itself off.
                enabled = false;
                return;
            }

            // Initialize magazine proxy visibility to match open bolt state
            if (magazine != null)
            {
                // Proxies start shown, matching the open-bolt rest state.
                _magazineProxyState = true;
                magazine.HideAllProxies = false;
                magazine.UpdateBulletDisplay();
            }
        }

        private void Update()
        {
            if (rifle == null || lifterTransform == null) return;

            // Bolt state/change detection
            bool boltStateChanged = _lastBoltState != rifle.CurBoltHandleState;
            bool boltLerpChanged = Mathf.Abs(_lastBoltLerp - rifle.BoltLerp) > 0.001f;
            _lastBoltState = rifle.CurBoltHandleState;
            _lastBoltLerp = rifle.BoltLerp;

            // --- Magazine Proxy Logic ---
            if (magazine != null)
            {
                // Proxies hide while the handle is Mid or Forward with travel under 0.99, except
                // during a lower; for example, Forward at 0.5 hides them and Rear shows them.
                bool shouldShowProxies = !((rifle.CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Mid && rifle.BoltLerp < 0.99f)
                    || (rifle.CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Forward && rifle.BoltLerp < 0.99f))
                    || _isLowering;
                if (shouldShowProxies != _magazineProxyState)
                {
                    _magazineProxyState = shouldShowProxies;
                    magazine.HideAllProxies = !shouldShowProxies;
                    magazine.UpdateBulletDisplay();
                }
            }

            // Monitor bolt handle state changes
            if (boltStateChanged || boltLerpChanged)
            {
                // Only trigger when handle is pulled back and bolt is fully open
                if (rifle.CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Rear && rifle.BoltLerp > 0.95f)
                {
                    // Stops repeated frames at the rear from restarting a lift that is running or
                    // finished.
                    if (!_isLifted && !_isLifting)
                    {
                        _isLifting = true;
                        _isLowering = false;
                        _isLifted = false;
                        _lerpProgress = 0f;
                    }
                }
                // Only trigger lowering when handle is forward/locked
                else if (rifle.CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Forward && rifle.BoltLerp < 0.05f)
                {
                    // A forward push during a running lift is ignored, because _isLifted is set
                    // only when the lift finishes.
                    if (_isLifted && !_isLowering)
                    {
                        _isLowering = true;
                        _isLifting = false;
                        _lerpProgress = 0f;
                    }
                }
            }
            // Smooth lifter animation
            if (_isLifting && _lerpProgress < 1f)
            {
                // With liftSpeed 5 at 60 fps, each frame adds about 0.083, so the lift takes about
                // 0.2 s.
                _lerpProgress += Time.deltaTime * liftSpeed;
                float t = Mathf.Clamp01(_lerpProgress);
                lifterTransform.localPosition = Vector3.Lerp(downPosition, upPosition, t);
                if (t >= 1f)
                {
                    _isLifted = true;
                    _isLifting = false;
                }
            }
            else if (!_isLifting && _isLifted && _lerpProgress < 1f)
            {
                // Runs only after a lower has reset _lerpProgress to 0; with lowerSpeed 3 it takes
                // about 0.33 s.
                _lerpProgress += Time.deltaTime * lowerSpeed;
                float t = Mathf.Clamp01(_lerpProgress);
                lifterTransform.localPosition = Vector3.Lerp(upPosition, downPosition, t);
                if (t >= 1f)
                {
                    _isLifted = false;
                    _isLowering = false;
                }
            }
            else if (!_isLifting && !_isLifted)
            {
                // When idle, the lifter snaps to its rest position every frame.
                lifterTransform.localPosition = downPosition;
            }
            else if (_isLifted && !_isLifting)
            {
                lifterTransform.localPosition = upPosition;
            }
        }
    }
}
