/*
 * Describes one move as an ordered list of steps plus the points it earns. Each step names the
 * cards to move, the placements they leave and reach, the cards to flip, the animation style and a
 * speed multiplier.
 */
using System.Collections.Generic;
using Features.Gameplay.Data;
using UnityEngine;

namespace Features.Gameplay
{
    public class MoveData
    {
        public readonly List<Step> MoveSteps;
        public readonly int PointsAmount;

        public MoveData(List<Step> moveSteps, int pointsAmount)
        {
            MoveSteps = moveSteps;
            PointsAmount = pointsAmount;
        }

        public class Step
        {
            public readonly List<CardView> CardsToMove;
            public readonly CardPlacementType From;
            public readonly CardPlacementType To;
            public readonly AddCardAnimationType CardAnimationType;
            public readonly List<CardView> CardsToFlip;
            public readonly float SpeedMultiplier;
            
            /// <summary>
            /// Keeps the given flip list as it is, including null. By default the speed is normal
            /// and all cards move together.
            /// </summary>
            public Step(List<CardView> cardsToMove, CardPlacementType from, CardPlacementType to, 
                List<CardView> cardsToFlip, float speedMultiplier = 1, 
                AddCardAnimationType cardAnimationType = AddCardAnimationType.AllInOne)
            {
                CardsToMove = cardsToMove;
                From = from;
                To = to;
                CardsToFlip = cardsToFlip;
                CardAnimationType = cardAnimationType;
                SpeedMultiplier = speedMultiplier;
            }

            /// <summary>
            /// Wraps a single card to flip in a list, or gives an empty list for null, so
            /// CardsToFlip is never null when built through this constructor.
            /// </summary>
            public Step(List<CardView> cardsToMove, CardPlacementType from, CardPlacementType to, 
                CardView cardToFlip = null, float speedMultiplier = 1, 
                AddCardAnimationType cardAnimationType = AddCardAnimationType.AllInOne)
            {
                CardsToMove = cardsToMove;
                From = from;
                To = to;
                CardsToFlip = cardToFlip != null ? new List<CardView> {cardToFlip} : new List<CardView>();
                CardAnimationType = cardAnimationType;
                SpeedMultiplier = speedMultiplier;
            }
        }
    }
}
