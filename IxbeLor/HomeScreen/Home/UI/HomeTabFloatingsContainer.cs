/*
 * Groups the six floating widgets of the home tab behind one object and forwards reset, event
 * subscription and unsubscription to each of them in the same fixed order. Only the trophy royale
 * widget takes setup data, through Initialize, which passes its four click and timer callbacks
 * straight through. Callers pair SubscribeToEvents with UnsubscribeFromEvents so each widget drops
 * the handlers it added.
 */
using System;
using IxbeLor.Quests.UI;
using IxbeLor.TrophyRoyale.UI;
using UnityEngine;

namespace IxbeLor.HomeScreen.Home.UI
{
    public class HomeTabFloatingsContainer : MonoBehaviour
    {
        [SerializeField] private TrophyRoyaleFloatingView trophyRoyaleFloatingView;
        [SerializeField] private DynamicFloatingsView dynamicFloatingsView;
        [SerializeField] private QuestsFloatingView questsFloatingView;
        [SerializeField] private QuestsProgressBarView questsProgressBarView;
        [SerializeField] private RightGroupFloatingIconsView rightGroupFloatingIconsView;
        [SerializeField] private StagedQuestFloatingView stagedQuestFloatingView;
        
        /// <summary>
        /// Returns every widget to its blank state; each serialized reference must be assigned in
        /// the scene, or the call throws at the first missing one and the widgets after it are not
        /// reset.
        /// </summary>
        public void ResetState()
        {
            trophyRoyaleFloatingView.ResetState();
            dynamicFloatingsView.ResetState();
            questsFloatingView.ResetState();
            questsProgressBarView.ResetState();
            rightGroupFloatingIconsView.ResetState();
            stagedQuestFloatingView.ResetState();
        }

        /// <summary>
        /// The four callbacks go only to the trophy royale widget; the other five widgets receive
        /// nothing here.
        /// </summary>
        public void Initialize(
            Action<int, DateTime> lockedStateClicked,
            Action<DateTime, bool> activeStateClicked,
            Action<DateTime, bool> inactiveStateClicked,
            Action<bool, bool> timerEnded)
        {
            trophyRoyaleFloatingView.Init(lockedStateClicked,
                activeStateClicked,
                inactiveStateClicked,
                timerEnded);
        }


        public void SubscribeToEvents()
        {
            trophyRoyaleFloatingView.SubscribeToEvents();
            
            dynamicFloatingsView.SubscribeToEvents();
            
            questsFloatingView.SubscribeToEvents();
            
            questsProgressBarView.SubscribeToEvents();
            
            rightGroupFloatingIconsView.SubscribeToEvents();
            
            stagedQuestFloatingView.SubscribeToEvents();
        }

        /// <summary>
        /// Mirrors SubscribeToEvents widget by widget, so a new widget has to be added to both
        /// methods as well as to ResetState.
        /// </summary>
        public void UnsubscribeFromEvents()
        {
            trophyRoyaleFloatingView.UnsubscribeFromEvents();
            
            dynamicFloatingsView.UnsubscribeFromEvents();
            
            questsFloatingView.UnsubscribeFromEvents();
            
            questsProgressBarView.UnsubscribeFromEvents();
            
            rightGroupFloatingIconsView.UnsubscribeFromEvents();
            
            stagedQuestFloatingView.UnsubscribeFromEvents();
        }
    }
}
