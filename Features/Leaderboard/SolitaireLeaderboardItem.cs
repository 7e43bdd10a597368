/*
 * Loads a leaderboard entry's avatar, and uses a random local sprite when no URL is given.
 */
using System.Threading.Tasks;
using IxbeLor.Content;
using IxbeLor.Leaderboard.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Features.Leaderboard
{
    public class SolitaireLeaderboardItem : LeaderboardItem
    {
        [SerializeField] protected AvatarImagesContainer imagesContainer;

        protected override async Task LoadUserAvatar(string avatarUrl, string avatarId)
        {
            if (string.IsNullOrEmpty(avatarUrl))
            {
                // Integer Random.Range excludes its upper bound, so the index stays inside the
                // list; one index is drawn, so every avatar image shows the same sprite.
                var randIndex = Random.Range(0, imagesContainer.AvatarElements.Count);
                playerAvatars.ForEach(playerAvatar =>
                {
                    playerAvatar.sprite = imagesContainer.AvatarElements[randIndex].Sprite;
                });
                return;
            }
            
            await base.LoadUserAvatar(avatarUrl, avatarId);
        }
    }
}
