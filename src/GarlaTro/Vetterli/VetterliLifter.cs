/*
 * Moves a lifter part between two local positions in step with a bolt-action rifle's bolt, and
 * hides or shows a magazine's proxy rounds. Each Update compares the bolt's handle state and lerp
 * with the previous frame's values. A full rearward draw starts a lift, and a forward push with
 * the lifter up starts a lowering. _isLifting, _isLifted and _isLowering form a small state
 * machine that _lerpProgress animates, and the lowering flag also forces the proxies to show.
 */
using UnityEngine;
using FistVR;

namespace GarlaTro.Vetterli {
    public class VetterliLifter : MonoBehaviour
    {
        [Header("References")]
        public BoltActionRifle rifle;
        public Transform lifterTransform;
        public FVRFireArmMagazine magazine;

        [Header("Positions")]
        public Vector3 downPosition;
        public Vector3 upPosition;

        [Header("Animation")]
        public float liftSpeed = 5f;
        public float lowerSpeed = 3f;

        /// <summary>
        /// _isLifted marks the lifter resting up, while the other two flags mark a move in
        /// progress; _lerpProgress runs from 0 to 1 for the active move and is reset when a new one
        /// starts.
        /// </summary>
        private bool _isLifted = false;
        private bool _isLifting = false;
        private bool _isLowering = false;
        private float _lerpProgress = 0f;

        /// <summary>
        /// Only frames where the bolt state or lerp changed are checked for a new trigger, so a
        /// bolt held still never restarts a move.
        /// </summary>
        private BoltActionRifle_Handle.BoltActionHandleState _lastBoltState;
        private float _lastBoltLerp;

        // Track how we manage the magazine proxies
        private bool _magazineProxyState = false;

        void Start()
        {
            if (rifle == null)
            {
                rifle = GetComponentInParent<BoltActionRifle>();
            }

            if (lifterTransform == null)
            {
                Debug.LogError("VetterliLifter: No lifter transform assigned!");
                enabled = false;
                return;
            }

            lifterTransform.localPosition = downPosition;

            if (magazine != null)
            {
                // Matches the proxies shown here, so Update only rewrites them when visibility
                // actually flips.
                _magazineProxyState = true;
                // Start with the magazine proxies shown
                magazine.HideAllProxies = false;
                magazine.UpdateBulletDisplay();
            }
        }

        void Update()
        {
            if (rifle == null || lifterTransform == null)
                return;

            bool boltStateChanged = _lastBoltState != rifle.CurBoltHandleState;
            bool boltLerpChanged = Mathf.Abs(_lastBoltLerp - rifle.BoltLerp) > 0.001f;

            _lastBoltState = rifle.CurBoltHandleState;
            _lastBoltLerp = rifle.BoltLerp;

            // === MAGAZINE PROXY LOGIC ===
            if (magazine != null)
            {
                // Proxies are hidden while the bolt is in the mid or forward state short of full travel,
                // unless the lifter is lowering.
                bool boltInTravel =
                    (rifle.CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Mid && rifle.BoltLerp < 0.99f) ||
                    (rifle.CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Forward && rifle.BoltLerp < 0.99f);
                // Example: with the bolt in Mid at lerp 0.5 the proxies are hidden, unless the
                // lifter is lowering at that moment.
                bool shouldBeVisible = !boltInTravel || _isLowering;

                // Update proxy visibility only when state changes
                if (shouldBeVisible != _magazineProxyState)
                {
                    _magazineProxyState = shouldBeVisible;
                    magazine.HideAllProxies = !shouldBeVisible;
                    magazine.UpdateBulletDisplay();
                }
            }

            if (boltStateChanged || boltLerpChanged)
            {
                // A lift starts only when the lifter is neither up nor already rising.
                if (rifle.CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Rear &&
                    rifle.BoltLerp > 0.95f &&
                    !_isLifted &&
                    !_isLifting)
                {
                    _isLifting = true;
                    _isLowering = false;
                    _isLifted = false;
                    _lerpProgress = 0f;
                }
                else if (rifle.CurBoltHandleState == BoltActionRifle_Handle.BoltActionHandleState.Forward &&
                         rifle.BoltLerp < 0.05f &&
                         _isLifted &&
                         !_isLowering)
                {
                    // _isLifted stays true until the lowering completes; resetting _lerpProgress
                    // to 0 is what lets the lowering branch below run.
                    _isLowering = true;
                    _isLifting = false;
                    _lerpProgress = 0f;
                }
            }

            if (_isLifting && _lerpProgress < 1f)
            {
                // With liftSpeed 5 the lift takes about 0.2 s, and the clamp lands an overshooting
                // frame exactly on upPosition.
                _lerpProgress += Time.deltaTime * liftSpeed;
                float lerp = Mathf.Clamp01(_lerpProgress);
                lifterTransform.localPosition = Vector3.Lerp(downPosition, upPosition, lerp);
                
                if (lerp >= 1f)
                {
                    _isLifted = true;
                    _isLifting = false;
                }
            }
            else if (!_isLifting && _isLifted && _lerpProgress < 1f)
            {
                // A finished lift leaves _lerpProgress at 1 or more, so this branch waits for a
                // lowering trigger; with lowerSpeed 3 the move takes about 0.33 s.
                _lerpProgress += Time.deltaTime * lowerSpeed;
                float lerp = Mathf.Clamp01(_lerpProgress);
                lifterTransform.localPosition = Vector3.Lerp(upPosition, downPosition, lerp);
                
                if (lerp >= 1f)
                {
                    _isLifted = false;
                    _isLowering = false;
                }
            }
            else if (!_isLifting && !_isLifted)
            {
                // At rest the lifter is pinned to its end position every frame.
                lifterTransform.localPosition = downPosition;
            }
            else if (_isLifted && !_isLifting)
            {
                lifterTransform.localPosition = upPosition;
            }
        }
    }
}
