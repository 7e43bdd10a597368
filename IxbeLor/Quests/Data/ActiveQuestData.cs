/*
 * Holds one active quest's schedule, point rules and metagames, plus eight UI sprites that are
 * fetched afterwards. The constructor sets the fixed values. LoadDataAsync then runs one
 * LoadSpriteFor per sprite through a caller-supplied loader, and each load writes its own property
 * when it finishes. The sprite properties stay null until those loads complete, so callers should
 * await LoadDataAsync, which returns this same instance, before reading them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IxbeLor.Quests.Communication;
using UnityEngine;

namespace IxbeLor.Quests.Data
{
    public class ActiveQuestData
    {
        public string Name { get; }
        public string QuestId { get; }
        public DateTime StartAt { get; }
        public DateTime EndAt { get; }
        public int PointsForFirstPlace { get; }
        public int PointForScore { get; }
        public int PointForCashTournament { get; }
        public List<QuestsResponse.Metagame> MetaGames { get; }

        public Sprite FloatingIconBackground { get; private set; }
        public Sprite PopupBackgroundBig { get; private set; }
        public Sprite PopupBackgroundSmall { get; private set; }
        public Sprite SymbolIcon { get; private set; }
        public Sprite RectangleBackground { get; private set; }
        public Sprite NumberBackground { get; private set; }
        public Sprite GrandPrize { get; private set; }
        public Sprite GrandPrizeRectangle { get; private set; }

        /// <summary>
        /// The check compares EndAt against DateTime.UtcNow, so EndAt must be in UTC for the result
        /// to be right. An end time exactly equal to now already counts as expired.
        /// </summary>
        public bool IsExpired => EndAt <= DateTime.UtcNow;

        public ActiveQuestData(
            string name,
            string questId,
            DateTime startAt,
            DateTime endAt,
            int pointsForFirstPlace,
            int pointForScore,
            int pointForCashTournament,
            List<QuestsResponse.Metagame> metaGames)
        {
            Name = name;
            QuestId = questId;
            StartAt = startAt;
            EndAt = endAt;
            PointsForFirstPlace = pointsForFirstPlace;
            PointForScore = pointForScore;
            PointForCashTournament = pointForCashTournament;
            MetaGames = metaGames;
        }

        public async Task<ActiveQuestData> LoadDataAsync(Func<string, Action<float>, CancellationToken, Task<Sprite>> getSprite,
            CancellationToken ct,
            string floatingIconUrl,
            string backgroundBigUrl,
            string backgroundSmallUrl,
            string symbolIconUrl,
            string rectangleUrl,
            string numberUrl,
            string grandPrizeUrl,
            string grandPrizeRectangleUrl)
        {
            // All eight loads start here at once rather than one after another. Each lambda writes
            // a different property, so the order in which they complete does not matter.
            var tasks = new List<Task>()
            {
                LoadSpriteFor(sprite => FloatingIconBackground = sprite, floatingIconUrl, ct, getSprite),
                LoadSpriteFor(sprite => PopupBackgroundBig = sprite, backgroundBigUrl, ct, getSprite),
                LoadSpriteFor(sprite => PopupBackgroundSmall = sprite, backgroundSmallUrl, ct, getSprite),
                LoadSpriteFor(sprite => SymbolIcon = sprite, symbolIconUrl, ct, getSprite),
                LoadSpriteFor(sprite => RectangleBackground = sprite, rectangleUrl, ct, getSprite),
                LoadSpriteFor(sprite => NumberBackground = sprite, numberUrl, ct, getSprite),
                LoadSpriteFor(sprite => GrandPrize = sprite, grandPrizeUrl, ct, getSprite),
                LoadSpriteFor(sprite => GrandPrizeRectangle = sprite, grandPrizeRectangleUrl, ct, getSprite)
            };
           
            // If any load faults or is cancelled through ct, this await rethrows. Sprites from
            // loads that had already finished stay assigned on this instance.
            await Task.WhenAll(tasks);

            return this;
        }

        private async Task LoadSpriteFor(Action<Sprite> onAssetLoaded,
            string url,
            CancellationToken ct,
            Func<string, Action<float>, CancellationToken, Task<Sprite>> getSprite)
        {
            // Null is passed as the progress callback, so no download progress is reported.
            var sprite = await getSprite.Invoke(url, null, ct);
            onAssetLoaded?.Invoke(sprite);
        }
    }
}
