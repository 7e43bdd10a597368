/*
 * End-to-end tests that start the game against the GameServerStub server, drive its UI with text
 * commands such as click, type, select and wait, and then check both the printed screen and the
 * server's state. Each test builds its own TestGame and disposes it, and sharing the Player
 * collection keeps xUnit from running them side by side. The private helpers chain into the usual
 * flows: a guest sign-up once the generated name has arrived, a phone sign-in that reads the SMS
 * code straight from the server, and opening the profile tab or the settings. Server state is
 * seeded and read through OnServer, which holds the state's lock.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using GameServerStub;
using Xunit;

namespace Solitaire.Tests
{
    /// <summary>The account jobs driven from the program's start as a new user drives them.</summary>
    [Collection("Player")]
    public class AccountJobsTests
    {
        /// <summary>
        /// Path prefix of the landing's sign-up popup in the screen text; tests build element paths
        /// by appending a child name to it.
        /// </summary>
        private const string SignUp = "SignUpPopupController/view/";

        /// <summary>Reads the server's state under its lock (the server answers on other threads).</summary>
        private static T OnServer<T>(TestGame game, Func<ServerState, T> read)
        {
            // Locking the State object keeps each read from seeing the server's data half-updated;
            // the seeding lambdas also run through here, so their writes are made under the same
            // lock.
            lock (game.Server.State)
            {
                return read(game.Server.State);
            }
        }

        /// <summary>The landing's sign-up popup once the server's name is in (typing earlier would be overwritten).</summary>
        private static string WaitForGeneratedName(TestGame game)
        {
            // Fails with the current screen as the message if no word character shows in the name
            // field within the wait, then captures the whole run of word characters, so a screen
            // with "nameInputField: [input: Guest42" gives "Guest42" and a name with a space would
            // be cut at the space.
            Assert.True(game.Player.WaitUntil(() => Regex.IsMatch(game.Screen(), "nameInputField: \\[input: \\w"), 15), game.Screen());
            return Regex.Match(game.Screen(), "nameInputField: \\[input: (\\w+)").Groups[1].Value;
        }

        /// <summary>What the outside SDKs' stand-ins print (to standard error) while the action runs.</summary>
        private static string SdkLog(Action action)
        {
            // Standard error is swapped for a StringWriter only while the action runs and restored
            // in finally, so an assertion failing inside the action still leaves the console as it
            // was and the log is never returned.
            TextWriter console = Console.Error;
            StringWriter log = new StringWriter();
            Console.SetError(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetError(console);
            }
            return log.ToString();
        }

        /// <summary>A new user signs up as a guest with the name given; returns the server's user.</summary>
        private static User SignUpGuest(TestGame game, string name)
        {
            // Waiting first matters, because the server's generated name arrives later and would
            // replace a name typed earlier.
            WaitForGeneratedName(game);
            game.Do($"type {SignUp}nameInputField {name}");
            game.Do($"click {SignUp}applyButton");
            // The wait's result is ignored; Single below then throws if the server holds no user
            // or more than one.
            game.Player.WaitUntil(() => OnServer(game, s => s.Users.Values.Any(u => u.UserName == name)), 15);
            return OnServer(game, s => s.Users.Values.Single());
        }

        [Fact]
        public void StartShowsLandingThenHomeAfterRestart()
        {
            using var game = new TestGame();
            // The screen returned when the apply button appears must already show the progress at
            // 100%.
            Assert.Contains("progressTextField: \"100%\"", game.WaitFor(SignUp + "applyButton"));
            SignUpGuest(game, "Restarter");
            // After a restart the stored session must lead straight to home, so the sign-up popup
            // must be absent there.
            game.Restart();
            string screen = game.WaitFor("SolitaireHomeScreenController/view/bottomNavController/view/profileButton");
            Assert.DoesNotContain(SignUp, screen);
        }

        [Fact]
        public void GuestSignUpKeepsNameAndPresetAvatarOnServer()
        {
            using var game = new TestGame();
            string first = WaitForGeneratedName(game);
            // Refreshing must bring a different generated name; the inner WaitForGeneratedName is
            // polled until the name it reads differs from the first one.
            game.Do($"click {SignUp}refreshNameButton");
            Assert.True(game.Player.WaitUntil(() => WaitForGeneratedName(game) != first, 5));
            game.Do($"click {SignUp}changeAvatarButton");
            game.Do("click ChooseAvatarPopupController/view/avatar_3");
            game.Do("click ChooseAvatarPopupController/view/continueButton");
            User user = SignUpGuest(game, "Ann Guest");
            // The avatar picked before sign-up must reach the server with the user, who must also
            // be marked as having started onboarding.
            Assert.True(user.OnboardingStarted);
            Assert.Equal("avatar_3", user.AvatarId);
            game.Do("click profileButton");
            game.WaitFor("ProfileController/view/userName: \"Ann Guest\"");
        }

        [Fact]
        public void GuestSignUpRefusesAnEmptyName()
        {
            using var game = new TestGame();
            WaitForGeneratedName(game);
            // Empties the name field through the player directly rather than through a type
            // command.
            game.Player.Type(SignUp + "nameInputField", "");
            game.Do($"click {SignUp}applyButton");
            // A refusal leaves nothing new to wait for, so a fixed pause is used; the popup must
            // still be open and the server must hold no user.
            game.Do("wait 2");
            Assert.Contains(SignUp + "applyButton", game.Screen());
            Assert.Empty(OnServer(game, s => s.Users.Values.ToList()));
        }

        /// <summary>The user goes to a home tab (the profile unless named), tapping it again if the first tap only scrolled to it.</summary>
        private static string OpenTab(TestGame game, string tab = "profileButton", string shown = "ProfileController/view/userName")
        {
            game.WaitFor("bottomNavController/view/" + tab);
            // Taps the tab, then home, then the tab again, pausing two seconds after each: if the
            // first tap only scrolled to the tab, the last tap opens it, and if it already opened
            // it, home and back return to it.
            foreach (string button in new[] { tab, "homeButton", tab })
            {
                game.Do("click " + button);
                game.Do("wait 2");
            }
            return game.WaitFor(shown);
        }

        /// <summary>A registered user on the server (as if from another device).</summary>
        private static User RegisteredUser(TestGame game, string name, string phone) => OnServer(game, s =>
        {
            // Created under the lock before the game looks it up; the name, phone and avatar are
            // what the sign-in tests later expect on screen or on the server.
            User user = s.NewUser();
            user.UserName = name;
            user.Phone = phone;
            user.IsRegistered = true;
            user.AvatarId = "avatar_2";
            return user;
        });

        /// <summary>Signs in by phone from the popup the caller opened; a wrong code is typed first when asked.</summary>
        private static void PhoneSignIn(TestGame game, string digits, string phone, bool wrongFirst = false)
        {
            const string SignIn = "SignInPopupController/view/";
            game.WaitFor(SignIn + "sendCodeButton");
            game.Do($"type {SignIn}phoneInputField {digits}");
            game.Do($"click {SignIn}sendCodeButton");
            // SmsCodes is keyed by the full number with +1, while the input field takes only the
            // ten digits.
            game.Player.WaitUntil(() => OnServer(game, s => s.SmsCodes.ContainsKey(phone)), 5);
            string code = OnServer(game, s => s.SmsCodes[phone]);
            if (wrongFirst)
            {
                // The wrong code is 000000, or 111111 when 000000 is the real one, so it always
                // differs from the code the server sent.
                game.Do($"type {SignIn}codeInputField {(code == "000000" ? "111111" : "000000")}");
                // The wrong code must raise the invalid-code alert, which is closed before the
                // real code is typed; typing the code is the last step, with no button pressed
                // after it.
                Assert.Contains("The verification code is invalid.", game.WaitFor("AlertPopupController/view/descriptionText"));
                game.Do("click AlertPopupController/view/closeButton");
            }
            game.Do($"type {SignIn}codeInputField {code}");
        }

        [Fact]
        public void PhoneSignInSignsInAsTheServersUser()
        {
            using var game = new TestGame();
            RegisteredUser(game, "Phoebe", "+12025550143");
            game.WaitFor(SignUp + "loginButton");
            game.Do($"click {SignUp}loginButton");
            PhoneSignIn(game, "2025550143", "+12025550143", wrongFirst: true);
            // The typed digits must appear on screen formatted with dashes.
            Assert.Contains("202-555-0143", game.Screen());
            game.WaitFor("bottomNavController/view/profileButton");
            game.Do("click profileButton");
            game.WaitFor("ProfileController/view/userName: \"Phoebe\"");
        }

        [Fact]
        public void RegistrationRefusesBadInputThenRegistersTheGuest()
        {
            const string Reg = "RegistrationPopupController/view/";
            using var game = new TestGame();
            SignUpGuest(game, "Regina");
            string profile = OpenTab(game);
            // A guest's profile must offer sign-in and registration and show none of the
            // registered user's part.
            Assert.Contains("ProfileController/view/guestUserUi/SignInButton: [button]", profile);
            Assert.DoesNotContain("registeredUserUi", profile);
            game.Do("click ProfileController/view/guestUserUi/RegisterButton");
            game.WaitFor(Reg + "sendCodeButton");
            game.Do($"type {Reg}firstNameInputField Regina");
            game.Do($"type {Reg}lastNameInputField Stone");
            game.Do($"type {Reg}emailInputField regina@example.com");
            game.Do($"type {Reg}phoneInputField 2025550177");
            // Dropdowns are chosen by index; the year index is later set to 30, which the end
            // check reads as a birth year 30 years back.
            game.Do($"select {Reg}yearDropDown 5");
            game.Do($"select {Reg}monthDropDown 2");
            game.Do($"select {Reg}dayDropDown 9");
            (string Step, string Error)[] refusals =
            {
                ($"type {Reg}zipCodeInputField 1234", "Invalid zip code."),
                ($"type {Reg}zipCodeInputField 10001", "years or"),
            };
            // Each refusal changes one field, tries to send the code and expects its alert: a
            // four-digit zip is invalid, then with a five-digit zip the year index 5 (five years
            // back) must be refused with an age message containing "years or".
            foreach ((string step, string error) in refusals)
            {
                game.Do(step);
                game.Do($"click {Reg}sendCodeButton");
                Assert.Contains(error, game.WaitFor("AlertPopupController/view/descriptionText"));
                game.Do("click AlertPopupController/view/acceptButton");
                game.Do("wait 1");
            }
            // Index 30 gives a birth year of the current year minus 30, as the last assertion
            // checks.
            game.Do($"select {Reg}yearDropDown 30");
            game.Do($"click {Reg}sendCodeButton");
            Assert.True(game.Player.WaitUntil(() => OnServer(game, s => s.SmsCodes.ContainsKey("+12025550177")), 5));
            game.Do($"type {Reg}codeInputField {OnServer(game, s => s.SmsCodes["+12025550177"])}");
            // The popup disappearing marks the end of registration; the server must then hold
            // exactly one user, registered, with the typed fields.
            game.Player.WaitUntil(() => !game.Screen().Contains(Reg), 10);
            User user = OnServer(game, s => s.Users.Values.Single());
            Assert.True(user.IsRegistered);
            Assert.Equal(("Regina", "Stone", "10001", "+12025550177"), (user.FirstName, user.LastName, user.ZipCode, user.Phone));
            Assert.Equal(DateTime.Now.Year - 30, user.BirthDate?.Year);
        }

        /// <summary>A registered user signs in by phone from the landing and opens the settings from the side menu.</summary>
        private static string SignedInSettings(TestGame game, string phone = "+12025550143")
        {
            RegisteredUser(game, "Setter", phone);
            game.WaitFor(SignUp + "loginButton");
            game.Do($"click {SignUp}loginButton");
            // Substring(2) drops the leading +1, so +12025550143 is typed as 2025550143.
            PhoneSignIn(game, phone.Substring(2), phone);
            return OpenSettings(game);
        }

        private static string OpenSettings(TestGame game)
        {
            game.WaitFor("topBarController/view/menuButton");
            game.Do("click topBarController/view/menuButton");
            game.Do("click HamburgerMenuPopupController/view/settingsButton");
            // Returns the screen as it is once the settings' close button shows.
            return game.WaitFor(Settings + "closeButton");
        }

        private const string Settings = "SettingsDisplayController/view/";

        [Fact]
        public void SettingsTogglesAreKeptAndSignOutClearsTheData()
        {
            using var game = new TestGame();
            SignedInSettings(game);
            // Each click flips a slider from 1 to 0; sound and haptics are turned off while music
            // is left on, and after the restart the screen must show 0, 1 and 0.
            game.Do($"click {Settings}soundSlider");
            game.Do($"click {Settings}hapticSlider");
            game.Do($"click {Settings}closeButton");
            game.Restart();
            string settings = OpenSettings(game);
            Assert.Contains("soundSlider/interactionSlider: [slider: 0]", settings);
            Assert.Contains("musicSlider/interactionSlider: [slider: 1]", settings);
            Assert.Contains("hapticSlider/interactionSlider: [slider: 0]", settings);
            foreach ((string button, string title, string url) in new[] { ("faqButton", "FAQ", "/faq"), ("privacyButton", "Privacy", "/privacy") })
            {
                string web = SdkLog(() =>
                {
                    game.Do($"click {Settings}{button}");
                    Assert.Contains($"WebPopupController/view/titleText: \"{title}\"", game.WaitFor("WebPopupController/view/titleText"));
                    game.Do("wait 1");
                });
                Assert.Contains("[UniWebView] load https://", web);
                Assert.Contains(url, web);
                game.Do("click WebPopupController/view/closeButton");
            }
            // Signing out must return to the landing and drop the access token from the saved
            // PlayerPrefs.json, while the user stays on the server.
            game.Do($"click {Settings}signOutButton");
            game.Do("click SignOutPopupController/view/yesButton");
            game.WaitFor(SignUp + "applyButton");
            Assert.DoesNotContain("AccessToken", File.ReadAllText(Path.Combine(game.DataPath, "PlayerPrefs.json")));
            Assert.Single(OnServer(game, s => s.Users.Values.ToList()));
        }

        [Fact]
        public void DeleteAccountRemovesTheUserFromTheServer()
        {
            using var game = new TestGame();
            SignedInSettings(game);
            game.Do($"click {Settings}deleteAccountButton");
            // Deleting must bring back the landing, and the server's user count must fall to zero
            // within the wait.
            game.Do("click DeleteAccountPopupController/view/deleteAccountButton");
            game.WaitFor(SignUp + "applyButton");
            Assert.True(game.Player.WaitUntil(() => OnServer(game, s => s.Users.Count == 0), 5));
        }

        [Fact]
        public void EditProfileKeepsNewNameAndAvatarOnServer()
        {
            const string Edit = "EditProfilePopupController/view/";
            using var game = new TestGame();
            RegisteredUser(game, "Eddie", "+12025550155");
            game.WaitFor(SignUp + "loginButton");
            game.Do($"click {SignUp}loginButton");
            PhoneSignIn(game, "2025550155", "+12025550155");
            OpenTab(game);
            game.Do("click ProfileController/view/registeredUserUi/EditProfileButton");
            game.WaitFor(Edit + "applyButton");
            // The new name and avatar must show on the profile and be stored on the server's
            // single user.
            game.Do($"type {Edit}nameInputField Edwina");
            game.Do($"click {Edit}changeAvatarButton");
            game.Do("click ChooseAvatarPopupController/view/avatar_4");
            game.Do("click ChooseAvatarPopupController/view/continueButton");
            game.Do($"click {Edit}applyButton");
            game.WaitFor("ProfileController/view/userName: \"Edwina\"");
            Assert.Equal(("Edwina", "avatar_4"), OnServer(game, s => (s.Users.Values.Single().UserName, s.Users.Values.Single().AvatarId)));
        }

        [Fact]
        public void TokensAreRefreshedNearExpiryAtStartAndAfter401()
        {
            using var game = new TestGame();
            SignUpGuest(game, "Tokyo");
            // Local helper that waits for the home screen's profile button.
            string HomeProfile() => game.WaitFor("bottomNavController/view/profileButton");
            HomeProfile();
            // Two ways to make the stored token stale, each followed by a restart: first the
            // locally stored expiry is set to now, then the server forgets every access token it
            // issued.
            foreach (Action expire in new Action[]
            {
                () => IxbeLor.Core.Data.Preferences.Instance.AccessTokenExpiresIn = DateTime.UtcNow,
                () => OnServer(game, s => { s.AccessTokens.Clear(); return 0; })
            })
            {
                // The refresh token held before each round is remembered; success means the server
                // no longer holds it, has issued an access token again and no alert is shown, and
                // Single needs exactly one refresh token at the start of each round, so a refresh
                // must replace the old one rather than add another.
                string refresh = OnServer(game, s => s.RefreshTokens.Keys.Single());
                expire();
                game.Restart();
                HomeProfile();
                Assert.True(game.Player.WaitUntil(() => OnServer(game, s => !s.RefreshTokens.ContainsKey(refresh) && s.AccessTokens.Count > 0), 10));
                Assert.DoesNotContain("AlertPopupController", game.Screen());
            }
        }

        [Fact]
        public void WithdrawalForfeitsBonusCashAndReachesTheServer()
        {
            const string Withdraw = "WithdrawalPopupController/view/";
            using var game = new TestGame();
            User user = RegisteredUser(game, "Wanda", "+12025550188");
            // The wallet is seeded on the server's user before sign-in: 50 cash and 5 bonus cash.
            OnServer(game, s => user.Wallet[IxbeLor.UserWallet.Data.CurrencyType.Cash] = 50m);
            OnServer(game, s => user.Wallet[IxbeLor.UserWallet.Data.CurrencyType.BonusCash] = 5m);
            game.WaitFor(SignUp + "loginButton");
            game.Do($"click {SignUp}loginButton");
            PhoneSignIn(game, "2025550188", "+12025550188");
            OpenTab(game);
            game.Do("click ProfileController/view/registeredUserUi/withdrawalButton");
            game.WaitFor(Withdraw + "submitButton");
            // The field ends with 12.50 typed after 40, and while the confirmation email differs
            // from the email, submit must stay not interactable.
            game.Do($"type {Withdraw}withdrawAmountInputField 40");
            game.Do($"type {Withdraw}withdrawAmountInputField 12.50");
            game.Do($"type {Withdraw}emailInputField wanda@example.com");
            game.Do($"type {Withdraw}confirmEmailInputField wanda@example.org");
            Assert.Contains(Withdraw + "submitButton: [button (not interactable)]", game.Screen());
            game.Do($"type {Withdraw}confirmEmailInputField wanda@example.com");
            game.Do($"click {Withdraw}submitButton");
            // an amount that is not a whole number of dollars is no amount, not the one typed before
            game.WaitFor("must not be $0");
            game.Do("click AlertPopupController/view/acceptButton");
            // With 20 the forfeit warning must show; after it cash goes from 50 to 30, bonus cash
            // from 5 to 0, and one order is stored with the confirmed email.
            game.Do($"type {Withdraw}withdrawAmountInputField 20");
            game.Do($"click {Withdraw}submitButton");
            Assert.Contains("All bonus cash is forfeited", game.WaitFor("AlertPopupController/view/descriptionText"));
            game.Do("click AlertPopupController/view/acceptButton");
            Assert.True(game.Player.WaitUntil(() => OnServer(game, s => user.Orders.Count == 1), 10));
            Assert.Equal(30m, OnServer(game, s => user.Balance(IxbeLor.UserWallet.Data.CurrencyType.Cash)));
            Assert.Equal(0m, OnServer(game, s => user.Balance(IxbeLor.UserWallet.Data.CurrencyType.BonusCash)));
            Assert.Equal("wanda@example.com", OnServer(game, s => user.Orders[0].PaymentEmail));
            // After the withdrawal the profile's withdrawal button must show as not interactable.
            game.WaitFor("ProfileController/view/registeredUserUi/withdrawalButton: [button (not interactable)]");
        }

        [Fact]
        public void SideMenuHelpSendsATicketAndTopBarExplainsTokensAndXp()
        {
            const string Help = "HelpPopupController/view/";
            using var game = new TestGame();
            SignUpGuest(game, "Helga");
            game.WaitFor("topBarController/view/menuButton");
            // The currency info popup must lead to the store, and the progress popup must show a
            // next-reward line before it is closed through its dimmed background.
            game.Do("click topBarController/view/virtualButton");
            game.Do("click VirtualCurrencyInfoPopupController/view/getTokensButton");
            game.WaitFor("StoreController/view/specialHeaderText");
            game.Do("wait 2");
            game.Do("click topBarController/view/progressButton");
            Assert.Contains("xpToNextLevelText: \"Next Reward:", game.WaitFor("ProgressionMenuPopupController/view/xpToNextLevelText"));
            game.Do("click ProgressionMenuPopupController/view/dimmingBackgroundButton");
            game.Do("click topBarController/view/menuButton");
            game.Do("click HamburgerMenuPopupController/view/helpButton");
            game.WaitFor(Help + "sendButton");
            // Category index 1 must be sent as the subject "Payments and withdrawals".
            game.Do($"select {Help}categoryDropdown 1");
            game.Do($"type {Help}emailInputField helga@example");
            game.Do($"type {Help}additionalInfoInputField My cash is missing");
            string sdkLog = SdkLog(() =>
            {
                game.Do($"click {Help}sendButton");
                Assert.Contains(Help + "sendButton", game.Screen());
                game.Do($"type {Help}emailInputField helga@example.com");
                game.Do($"click {Help}sendButton");
                game.Do("wait 1");
            });
            Assert.DoesNotContain(Help, game.Screen());
            Assert.Contains("[Zendesk] request to", sdkLog);
            Assert.Contains("from Helga <helga@example.com>, subject: Payments and withdrawals", sdkLog);
        }

        [Fact]
        public void ProfileShowsTheServersTransactionsMergingSameTimeEntryFees()
        {
            using var game = new TestGame();
            User user = RegisteredUser(game, "Penny", "+12025550199");
            OnServer(game, s =>
            {
                // A 25 deposit, then entry fees of 3 cash and 1 bonus cash; the profile must list
                // them newest first with both fees as one row: Tournament Entered -$4, then
                // Deposit +$25.
                s.Credit(user, IxbeLor.UserWallet.Data.CurrencyType.Cash, 25m, IxbeLor.UserWallet.Data.TransactionType.Deposit);
                s.Debit(user, IxbeLor.UserWallet.Data.CurrencyType.Cash, 3m, IxbeLor.UserWallet.Data.TransactionType.TournamentEntryFee);
                s.Debit(user, IxbeLor.UserWallet.Data.CurrencyType.BonusCash, 1m, IxbeLor.UserWallet.Data.TransactionType.TournamentEntryFee);
                return 0;
            });
            game.WaitFor(SignUp + "loginButton");
            game.Do($"click {SignUp}loginButton");
            PhoneSignIn(game, "2025550199", "+12025550199");
            string profile = OpenTab(game);
            // Takes each transaction row's type and value text in screen order and joins them with
            // "|".
            string rows = string.Join("|", Regex.Matches(game.WaitFor("transactionValue"), "ProfileController/view/scrollRect/Content/transactionElementPrefab\\(Clone\\)/transaction(?:Type|Value): (.*)").Select(m => m.Groups[1].Value));
            Assert.Equal("\"Tournament Entered\"|\"-$4\"|\"Deposit\"|\"+$25\"", rows);
            // A registered user's profile must offer withdrawal with no tooltip blocker and show
            // no guest part.
            Assert.Contains("ProfileController/view/registeredUserUi/withdrawalButton: [button]", profile);
            Assert.DoesNotContain("withdrawalInfoTooltipBlockerButton", profile);
            Assert.DoesNotContain("guestUserUi", profile);
        }

        [Fact]
        public void RateUsAfterAClaimSendsTheStarsToTheServer()
        {
            using var game = new TestGame();
            User user = RegisteredUser(game, "Rita", "+12025550166");
            OnServer(game, s =>
            {
                // Seeds a finished, submitted run of the second seeded tournament template at rank
                // 1 with a prize still to claim, so the results tab has something to collect.
                var template = s.Seed.Get<System.Collections.Generic.List<IxbeLor.Tournaments.Communication.TournamentTemplate>>("tournaments")[1];
                user.Tournaments.Add(new TournamentRun { Id = "done", Template = template, JoinedAt = DateTime.UtcNow.AddHours(-3), FinishedAt = DateTime.UtcNow.AddHours(-2),
                    Submitted = true, Rank = 1, Score = 900, NeedToClaim = true, Opponents = new System.Collections.Generic.List<Opponent>() });
                return 0;
            });
            game.WaitFor(SignUp + "loginButton");
            game.Do($"click {SignUp}loginButton");
            PhoneSignIn(game, "2025550166", "+12025550166");
            // The awaited path ResultsController/view/collectAllButton is a substring of the
            // SolitaireResultsController path clicked next, so the wait is met by that button.
            OpenTab(game, "resultsButton", "ResultsController/view/collectAllButton");
            game.Do("click SolitaireResultsController/view/collectAllButton");
            game.Do("click CollectPrizePopupController/view/collectButton");
            game.Do("click CurrencyAnimationController/view/skipAnimationButton");
            game.WaitFor("RateUsPopupController/view/starsPopup/star4");
            // The fourth star gives a rating of 4; the test waits until the server holds the
            // suggestion, then checks the rating and the text together.
            game.Do("click RateUsPopupController/view/starsPopup/star4/button");
            game.Do("click RateUsPopupController/view/starsSendButton");
            game.Do("type RateUsPopupController/view/suggestionInputField More card backs");
            game.Do("click RateUsPopupController/view/reviewSendButton");
            Assert.True(game.Player.WaitUntil(() => OnServer(game, s => user.RateUs?.Suggestion != null), 5));
            Assert.Equal((4, "More card backs"), OnServer(game, s => (user.RateUs.Rate, user.RateUs.Suggestion)));
        }
    }
}
