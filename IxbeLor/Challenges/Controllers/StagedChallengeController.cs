/*
 * Plain holder pairing a StagedChallengeData with an OnClose Action. It has no behavior, so
 * whoever creates it fills both public fields directly.
 */
using System;
using IxbeLor.Challenges.Communication;
using IxbeLor.Challenges.Data;
using IxbeLor.RemoteSettings;
using IxbeLor.Challenges.Managers;
using IxbeLor.Challenges.Views;
using IxbeLor.Core.Analytics;
using IxbeLor.Core.Common;
using IxbeLor.Core.Communication;
using IxbeLor.Core.Extensions;
using IxbeLor.Core.Navigation;
using IxbeLor.Core.UI;
using IxbeLor.Managers;
using IxbeLor.Progression.Managers;
using IxbeLor.RemoteSettings.AppLaunchPopupOrdering;
using IxbeLor.Tournaments.Data;
using IxbeLor.User.Managers;
using IxbeLor.UserWallet.Data;
using IxbeLor.UserWallet.Managers;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace IxbeLor.Challenges.Controllers
{
	public class StagedChallengeControllerIntent
	{
		public StagedChallengeData ChallengeData;
		/// <summary>
		/// May be left null; nothing here checks it.
		/// </summary>
		public Action OnClose;
	}
}
