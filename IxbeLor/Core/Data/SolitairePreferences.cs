/*
 * Reads and writes solitaire-specific values in PlayerPrefs, using one key per property named
 * after that property. Complex values are stored as JSON through Json.NET, and dates as strings
 * formatted in the current culture. Most getters fall back to a default when a value is missing or
 * cannot be read. Only the onboarding status setter saves right away; the other setters depend on
 * Save being called.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Features.GameplayOnboarding.Communication;
using JetBrains.Annotations;
using IxbeLor.Core.Common;
using IxbeLor.Tournaments.Communication;
using IxbeLor.Tournaments.Data;
using Managers;
using Newtonsoft.Json;
using UnityEngine;

namespace IxbeLor.Core.Data
{
    public class SolitairePreferences : LazySingleton<SolitairePreferences>
    {
        public void Save()
        {
            PlayerPrefs.Save();
        }
        
        public GameplayOnboardingStatus GameplayOnboardingStatus
        {
            get
            {
                try
                {
                    // A missing key reads as 0, which is cast to the status enum.
                    return (GameplayOnboardingStatus)PlayerPrefs.GetInt(nameof(GameplayOnboardingStatus), 0);
                }
                catch (Exception)
                {
                    // On failure the stored value is reset to Undefined through the setter, which
                    // also saves.
                    GameplayOnboardingStatus = GameplayOnboardingStatus.Undefined;
                    return GameplayOnboardingStatus.Undefined;
                }
            }
            set
            {
                PlayerPrefs.SetInt(nameof(GameplayOnboardingStatus), (int)value);
                PlayerPrefs.Save();
            }
        }
        
        public List<GetUserOnboardingResponse.Reward> GameplayOnboardingRewards
        {
            get 
            {
                var json = PlayerPrefs.GetString(nameof(GameplayOnboardingRewards));

                // When nothing is stored, default rewards are returned: 100 virtual currency and
                // 0.5 cash. This default list is not written back to PlayerPrefs.
                if (string.IsNullOrEmpty(json))
                    return new List<GetUserOnboardingResponse.Reward>
                    {
                        new GetUserOnboardingResponse.Reward {Amount = 100, RewardType = RewardType.VirtualCurrency},
                        new GetUserOnboardingResponse.Reward {Amount = Convert.ToDecimal(0.5), RewardType = RewardType.Cash},
                    };
                // A malformed stored string is not caught here, so the deserializer's exception
                // reaches the caller.
                return JsonConvert.DeserializeObject<List<GetUserOnboardingResponse.Reward>>(json);
            }
            set => PlayerPrefs.SetString(nameof(GameplayOnboardingRewards), JsonConvert.SerializeObject(value));
        }

        [CanBeNull]
        public LeaderboardWinnersResponse WelcomeTournamentSavedData
        {
            get
            {
                try
                {
                    var json = PlayerPrefs.GetString(nameof(WelcomeTournamentSavedData));
                    // An empty stored value and a failed deserialization both give null.
                    return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<LeaderboardWinnersResponse>(json);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            // Assigning null stores the JSON text null, which the getter deserializes back to
            // null.
            set => PlayerPrefs.SetString(nameof(WelcomeTournamentSavedData), JsonConvert.SerializeObject(value));
        }
        
        public DateTime WelcomeTournamentFinishedAt
        {
            get
            {
                DateTime resultDateTime;
                try
                {
                    // With no stored value, the current UTC time is formatted and parsed back, so
                    // the getter returns about now. Writing and parsing both use the current
                    // culture, and any parse failure also returns UtcNow.
                    resultDateTime = DateTime.Parse(PlayerPrefs.GetString(nameof(WelcomeTournamentFinishedAt), DateTime.UtcNow.ToString(CultureInfo.CurrentCulture)));
                }
                catch (Exception)
                {
                    resultDateTime = DateTime.UtcNow;
                }

                return resultDateTime;
            }
            set => PlayerPrefs.SetString(nameof(WelcomeTournamentFinishedAt), value.ToString(CultureInfo.CurrentCulture));
        }
    }
}
