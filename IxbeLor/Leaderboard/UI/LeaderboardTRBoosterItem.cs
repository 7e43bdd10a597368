/*
 * Draws one row of the booster strip and animates it as the strip or the user's row passes. The
 * strip gives a row a window through SetMoveLimitValues, then feeds positions through OnListMove,
 * OnSelfMove or NotifySelf, each turning a position into progress from 0 to 1 in that window. The
 * first positive progress moves the row one place down and raises RankChangedOnMove, which the
 * strip answers with DecreaseRank on the user's row. _initRank is the rank on show, and every
 * change redraws the place view.
 */
#nullable enable
using System;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Content;
using IxbeLor.Core.Common;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Utils;
using IxbeLor.HomeScreen.Results.UI;
using IxbeLor.TrophyRoyale.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Leaderboard.UI
{
    public class LeaderboardTRBoosterItem : MonoBehaviour
    {
        [SerializeField]
        private ResultElementPlaceView placeView = null!;
        [SerializeField]
        private Image playerAvatar = null!;
        [SerializeField]
        private TextMeshProUGUI playerName = null!;
        [SerializeField]
        private TextMeshProUGUI points = null!;
        [SerializeField]
        private RectTransform itemContentParentRT = null!;
        [SerializeField]
        private RectTransform itemRT = null!;
        [SerializeField]
        private Image bg = null!;
        [SerializeField]
        private Image selfBg = null!;
        [SerializeField]
        private ParticleSystem particles = null!;

        [Header("Place Text Colours")]
        [SerializeField]
        private TMP_ColorGradient? defaultTextColours;

        [SerializeField]
        private TMP_ColorGradient[]? placeTextColours;

        [Header("Animation Settings")]
        [Range(0f, 10f)]
        [SerializeField]
        private float maxMovementAngle = 7f;

        /// <summary>
        /// The share of the window over which tilt grows to full. With 0.25, full tilt is reached a
        /// quarter of the way through.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float maxAnglePerUnitMultiplier = 0.25f;

        [Range(2, 5)]
        [SerializeField]
        private int bouncesAmount = 2;

        [Range(0f, 1f)]
        [SerializeField]
        private float bouncesAngleMultiplier = 0.5f;

        [Range(0f, 0.5f)]
        [SerializeField]
        private float firstBounceTime = 0.25f;

        /// <summary>
        /// Scales how far a row slides during a list scroll compared with its window.
        /// </summary>
        [Range(1f, 2f)]
        [SerializeField]
        private float hideLeftMultiplier = 1.5f;

        private CancellationToken _ct;

        /// <summary>
        /// Starting with an empty handler lets the event be raised without a null check.
        /// </summary>
        public event Action RankChangedOnMove = () => { };

        public RectTransform ItemRT => itemRT;
        public RectTransform ContentParentRT => itemContentParentRT;
        public RectTransform PlayerAvatarRT => playerAvatar.rectTransform;
        public string Name => playerName.text;
        /// <summary>
        /// These hold the window ends and their difference. _pendingMove arms the one-time rank
        /// change, and _canAnimate stops updates once progress reaches 1.
        /// </summary>
        private float _startMovePos;
        private float _endMovePos;
        private float _onListMoveDist;
        private bool _pendingMove;
        private bool _canAnimate;

        private int _initRank;

        public void Initialize(TRBoosterPlayerModel model, CancellationToken cancellationToken)
        {
            _ct = cancellationToken;

            _initRank = model.Rank;

            placeView.Initialize(_initRank, GetRankTextColor);

            playerName.text = model.IsSelf ? "You" : model.Name;
            points.text = model.Score.ToString();

            LoadUserAvatar(model.Avatar, model.AvatarId).FireAndForget();

            bg.gameObject.SetActive(!model.IsSelf);
            selfBg.gameObject.SetActive(model.IsSelf);
        }

        /// <summary>
        /// Setting both flags arms the row again for a new pass. Start minus end is negative for a
        /// rising window, so 0 and 160 give -160.
        /// </summary>
        public void SetMoveLimitValues(float startPos, float endPos)
        {
            _canAnimate = true;
            _pendingMove = true;
            _startMovePos = startPos;
            _endMovePos = endPos;
            _onListMoveDist = _startMovePos - _endMovePos;
        }

        public void OnListMove(float listPos)
        {
            // InverseLerp clamps to 0..1 and gives 0 for an empty window, so positions before the
            // window change nothing.
            float progress = Mathf.InverseLerp(_startMovePos, _endMovePos, listPos);

            AnimateOnListMove(progress);
        }

        private void AnimateOnListMove(float progress)
        {
            if (_canAnimate)
            {
                // Only the first positive progress changes the rank, so one pass shifts it by
                // exactly one place.
                if (_pendingMove && progress > 0f)
                {
                    _pendingMove = false;
                    _initRank++;
                    placeView.Initialize(_initRank, GetRankTextColor);
                    RankChangedOnMove();
                }

                // A 7-degree maximum with 0.25 gives 2.8 degrees at progress 0.1 and the full 7
                // from 0.25 on. The offset at full progress is 1.5 * -160 = -240.
                float z = Mathf.InverseLerp(0f, maxAnglePerUnitMultiplier, progress) * maxMovementAngle;
                itemContentParentRT.eulerAngles = new Vector3(0f, 0f, z);
                itemContentParentRT.anchoredPosition = new Vector2(hideLeftMultiplier * progress * _onListMoveDist, 0f);

                // After progress reaches 1 the row keeps its last tilt and offset.
                _canAnimate = progress < 1f;
            }
        }

        public void OnListMoveFinished()
        {
        }

        public void OnSelfMove(float selfPos)
        {
            float progress = Mathf.InverseLerp(_startMovePos, _endMovePos, selfPos);

            AnimateOnSelfMove(progress);
        }

        private void AnimateOnSelfMove(float progress)
        {
            if (_canAnimate)
            {
                if (_pendingMove && progress > 0f)
                {
                    _pendingMove = false;
                    _initRank++;
                    placeView.Initialize(_initRank, GetRankTextColor);
                    RankChangedOnMove();
                }

                float z = Mathf.InverseLerp(0, maxAnglePerUnitMultiplier, progress) * maxMovementAngle;
                itemContentParentRT.eulerAngles = new Vector3(0f, 0f, z);

                // Here the offset is just the window length, so the row shifts by exactly one
                // window.
                itemContentParentRT.anchoredPosition = new Vector2(progress * _onListMoveDist, 0f);

                _canAnimate = progress < 1f;

                // Reaching the end starts the settling bounce without awaiting it.
                if (!_canAnimate)
                {
                    PlayBounceAnimation().FireAndForget();
                }
            }
        }

        public void NotifySelf(float listPos)
        {
            float progress = Mathf.InverseLerp(_startMovePos, _endMovePos, listPos);

            // The user's row tilts the opposite way and has no arming or stop flag, so it follows
            // every call.
            float z = Mathf.InverseLerp(0f, maxAnglePerUnitMultiplier, progress) * -maxMovementAngle;
            itemContentParentRT.eulerAngles = new Vector3(0f, 0f, z);
        }

        public void SetPointsValue(int newPoints)
        {
            points.text = newPoints.ToString();
        }

        public void StartParticles()
        {
            particles.Play();
        }

        public void DecreaseRank()
        {
            _initRank--;
            placeView.Initialize(_initRank, GetRankTextColor);
        }

        [ContextMenu(nameof(PlayBounceAnimation))]
        public async Task PlayBounceAnimation()
        {
            // With 7 degrees, 2 bounces, 0.5 and 0.25 s: each step is 3.5 and the first extra is
            // (7-3.5)*0.5 = 1.75. The row swings to 8.75 degrees opposite its tilt in 0.25 s, then
            // back to no rotation in 0.125 s.
            float bounceDecelerationAngle = maxMovementAngle / bouncesAmount;
            // The sign of the quaternion's z gives the current tilt direction, and Mathf.Sign
            // returns 1 for 0.
            float startSign = Mathf.Sign(itemContentParentRT.localRotation.z);

            float previousZ = maxMovementAngle;
            float additionalAngle = (maxMovementAngle - bounceDecelerationAngle) * bouncesAngleMultiplier;
            float bounceTime = firstBounceTime;

            // Each bounce swings to the other side with a smaller angle and a shorter time, and
            // the last one ends at no rotation.
            for (int i = 0; i < bouncesAmount; i++)
            {
                // Cancellation throws here, stopping between bounces.
                _ct.ThrowIfCancellationRequested();

                float additionalZAngle = previousZ + additionalAngle;

                var currentRotation = itemContentParentRT.localRotation;
                await TaskHelper.ProgressInTime(bounceTime, t =>
                {
                    itemContentParentRT.localRotation = Quaternion.Lerp(currentRotation, 
                        i == bouncesAmount - 1 ? new Quaternion(0f, 0f, 0f, 1f) : (Quaternion.Euler(0f, 0f, (additionalZAngle) * -startSign)), t);
                }, true, _ct);

                previousZ = additionalAngle;
                additionalAngle -= bounceDecelerationAngle * bouncesAngleMultiplier;
                startSign = -startSign;
                bounceTime -= bounceTime / bouncesAmount;
            }
        }

        protected virtual async Task LoadUserAvatar(string? avatarUrl, string avatarId)
        {
            try
            {
                Sprite avatarSprite = await LazySingleton<AvatarAssetsProvider>.Instance.GetUserAvatarAsync(avatarUrl, avatarId, _ct);

                // A cancellation after the await leaves the image unchanged. Other exceptions are
                // not caught here.
                _ct.ThrowIfCancellationRequested();

                playerAvatar.gameObject.SetActive(avatarSprite != null);

                if (avatarSprite != null)
                {
                    playerAvatar.sprite = avatarSprite;
                }
            }
            catch (OperationCanceledException)
            {
                // ignore
            }
        }

        private TMP_ColorGradient GetRankTextColor(int rank)
        {
            // Ranks from 1 to the array length pick their own gradient. With three gradients, rank
            // 4 or rank 0 gets the default.
            if (!placeTextColours.IsNullOrEmpty() && rank >= 1 && rank <= placeTextColours!.Length)
            {
                return placeTextColours[rank - 1];
            }

            return defaultTextColours!;
        }
    }
}
