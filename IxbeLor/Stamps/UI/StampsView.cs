/*
 * Draws a stamp card as an ordered set of StampItem slots under stampsContent and animates a
 * stamping tool onto the newest slot. Awake adopts the slots already in the hierarchy and records
 * the tool's start position. Setting CountOfStamps then destroys or instantiates slots to match.
 * Initialize applies a card snapshot: slot count, stamped slots, and a timer that reloads
 * StampsManager data when it ends. ShowStampAnimation animates one newly collected stamp and
 * shakes the box when the card becomes full.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxbeLor.Core.Common;
using IxbeLor.Core.Data;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.UI;
using IxbeLor.Core.Utils;
using IxbeLor.Stamps.Communication;
using IxbeLor.Stamps.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace IxbeLor.Stamps.UI
{
    public class StampsView : MonoBehaviour
    {
        #region constants

        private const string WiggleAnimationName = "Wiggle";
        private const string BoxShakeAnimationName = "BoxShake";

        #endregion

        #region Events

        public event Action InfoClicked = () => { };

        #endregion

        #region serizalized

        /// <summary>
        /// Instantiated when the card needs more slots than the hierarchy provides; the prefab must
        /// carry a StampItem.
        /// </summary>
        [SerializeField] private GameObject stampPrefab;
        [SerializeField] private GameObject stampsContent;
        [SerializeField] private RectTransform toolObject;
        [SerializeField] private Image toolGlow;
        /// <summary>
        /// Where the tool travels after stamping, before it is hidden and reset.
        /// </summary>
        [SerializeField] private RectTransform finalToolPosition;

        [SerializeField] private TimerView timerView;
        [SerializeField] private Button infoButton;

        [SerializeField] private Animation stampsAnimation;

        #endregion

        #region private fields

        /// <summary>
        /// Slot i is the i-th stamp and also sits at sibling index i.
        /// </summary>
        private List<StampItem> _stampItems = new List<StampItem>();
        private int _countOfStamps = 0;

        /// <summary>
        /// Last collected count shown, used to skip an animation that would repeat.
        /// </summary>
        private int _countOfCollectedStamps;
        
        private bool _isInit;
        
        private Vector3 _toolInitialPosition;
        #endregion

        #region monobehavior

        /// <summary>
        /// The listener is added on enable and removed on disable, so toggling the object does not
        /// stack it.
        /// </summary>
        private void OnEnable()
        {
            infoButton.onClick.AddListener(OnInfoButtonClicked);
        }

        private void OnDisable()
        {
            infoButton.onClick.RemoveListener(OnInfoButtonClicked);
        }

        #endregion

        #region properties

        public int CountOfStamps
        {
            get => _countOfStamps;
            // Setting rebuilds the slots immediately, even when the value is unchanged.
            set
            {
                _countOfStamps = value;
                UpdatedUI();
            }
        }

        #endregion

        #region public methods

        public void SetStampAtIndex(int index, bool isStamped)
        {
            // Out-of-range indices are ignored.
            if (index >= 0 && index < _stampItems.Count)
            {
                _stampItems[index].IsStamped = isStamped;
            }
        }

        public void SetStampedCount(int count)
        {
            for (int i = 0; i < _stampItems.Count; i++)
            {
                // Example: count 2 with five slots stamps slots 0 and 1 and clears slots 2 to 4.
                SetStampAtIndex(i, i < count);
            }
        }

        public void Initialize(ActiveUserStampsData data)
        {
            if (data == null) return;
            
            // Makes sure the slots are collected even if Awake has not run yet.
            if (!_isInit)
            {
                InitStartedItems();
            }
            
            timerView.Init(data.EndAt, () =>
             {
                // When the countdown ends, card data is reloaded in the background without being
                // awaited.
                LazySingleton<StampsManager>.Instance.UpdateActiveUserStamps().FireAndForget();
            });

            // Slots are resized before stamping, so SetStampedCount reaches every slot.
            CountOfStamps = data.CountOfStamps;
            _countOfCollectedStamps = data.CollectedStamps;
            
            SetStampedCount(_countOfCollectedStamps);
        }

        /// <summary>
        /// Expects a count between 1 and the slot count, since the slot at count - 1 is animated.
        /// Example: 3 animates slot index 2.
        /// </summary>
        public async Task ShowStampAnimation(int countOfCollectedStamps)
        {
            if (_countOfCollectedStamps == countOfCollectedStamps)
            {
                //prevent to play animation when user just open popup again without collecting stamps
                return;
            }
            
            _countOfCollectedStamps = countOfCollectedStamps;
            
            toolObject.gameObject.SetActive(true);
            
            // Started without awaiting, so the flight overlaps the wiggle and glow. Each step
            // lerps from the current value rather than a fixed start, so motion eases toward the
            // target.
            TaskHelper.ProgressInTime(0.4f, f =>
            {
                toolObject.transform.localPosition =
                    Vector3.Lerp(toolObject.transform.localPosition, _stampItems[_countOfCollectedStamps-1].transform.localPosition, f);

                toolObject.localScale = Vector3.Lerp(toolObject.localScale, new Vector3(0.25f,0.25f,1), f);
            }).FireAndForget();

            await Task.Delay(100);
            
            stampsAnimation.Play(WiggleAnimationName);

            
            await TaskHelper.ProgressInTime(0.2f, f =>
            {
                var glowColor = toolGlow.color;
                glowColor.a = Mathf.Lerp(glowColor.a, 1, f);
                
                toolGlow.color = glowColor;
            });
            
            // The glow fade is not awaited and overlaps the particle burst.
            TaskHelper.ProgressInTime(0.2f, f =>
            {
                var glowColor = toolGlow.color;
                glowColor.a = Mathf.Lerp(glowColor.a, 0, f);
                
                toolGlow.color = glowColor;
            }).FireAndForget();
            
            await Task.Delay(100);
            
            _stampItems[_countOfCollectedStamps - 1].PlayParticles();
           
            await TaskHelper.ProgressInTime(0.1f, f =>
            {
                // A slight scale-up just before the slot is marked stamped.
                toolObject.localScale = Vector3.Lerp(toolObject.localScale, new Vector3(0.28f, 0.28f, 1), f);
            });
            
            SetStampAtIndex(_countOfCollectedStamps-1, true);

            await Task.Delay(100);
            
            await TaskHelper.ProgressInTime(0.4f, f =>
            {
                toolObject.transform.localPosition =
                    Vector3.Lerp(toolObject.transform.localPosition, finalToolPosition.transform.localPosition, f);

                toolObject.localScale = Vector3.Lerp(toolObject.localScale, Vector3.one, f);
            });

            // Restores the tool to the state recorded in Awake for the next run.
            toolObject.gameObject.SetActive(false);
            toolObject.localScale = Vector3.one;
            toolObject.transform.localPosition = _toolInitialPosition;

            
            _stampItems[_countOfCollectedStamps - 1].StopParticles();
            
            // The box shake plays only when the last slot was filled.
            if (CountOfStamps == _countOfCollectedStamps)
            {
                await stampsAnimation.PlayAsync(BoxShakeAnimationName);
            }
        }

        public void ResetView()
        {
            timerView.DisableTimerViewImmediate();
        }

        #endregion

        #region private methods

        private void Awake()
        {
            InitStartedItems();

            _toolInitialPosition = toolObject.transform.localPosition;
        }

        private void InitStartedItems()
        {
            if (_isInit)
            {
                return;
            }
            // Includes inactive children, and each one is reset to unstamped.
            var startedItems = stampsContent.GetComponentsInChildren<StampItem>(true);
            
            if(!startedItems.IsNullOrEmpty())
            {
                foreach (var startedStampItem in startedItems)
                {
                    startedStampItem.IsStamped = false;
                }

                _stampItems = startedItems.ToList();
            }
            
            // With no children found, the list keeps its contents and CountOfStamps becomes its
            // count.
            CountOfStamps = _stampItems.Count;
            
            _isInit = true;
        }

        private void UpdatedUI()
        {
            // Shrinking keeps the first CountOfStamps slots in order and destroys the rest.
            // Example: five slots and count 3 destroy slots 3 and 4, then RemoveRange(3, 2) drops
            // them from the list.
            if (_countOfStamps < _stampItems.Count)
            {
                for (int i = 0; i < _stampItems.Count; i++)
                {
                    if (i < _countOfStamps)
                    {
                        _stampItems[i].gameObject.transform.SetSiblingIndex(i);
                    }
                    else
                    {
                        Destroy(_stampItems[i].gameObject);
                    }
                }
                
                _stampItems.RemoveRange(_countOfStamps, Math.Abs(_stampItems.Count-_countOfStamps));
            }
            else
            {
                // Growing or equal: existing slots are reordered and prefabs fill the missing
                // ones. Example: three slots and count 5 instantiate two more at indices 3 and 4.
                for (int i = 0; i < _countOfStamps; i++)
                {
                    if (i < _stampItems.Count)
                    {
                        _stampItems[i].gameObject.transform.SetSiblingIndex(i);
                    }
                    else
                    {
                        var stampItem = Instantiate(stampPrefab, stampsContent.transform);
                        stampItem.transform.SetSiblingIndex(i);
                        _stampItems.Add(stampItem.GetComponent<StampItem>());
                    }
                }
            }
           
        }

        private void OnInfoButtonClicked()
        {
            InfoClicked.Invoke();
        }
        
        #endregion
    }
}
