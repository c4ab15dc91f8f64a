/*
 * Tests the cross-promotion interstitial and banner, and the ranking and sign-in buttons, by
 * pressing buttons through the example driver and checking the lines it logs. Every test but the
 * first starts through Game.Start, which closes the interstitial. The first uses Driver.Start so
 * the interstitial is still on the title. Banner tests vary language, platform and the
 * cross-promotion folder: a downloaded one, one that does not exist, or a copy with Windows line
 * ends.
 */
using System.IO;
using Example;
using FENLEVIA;
using FENLEVIA.Util;
using MPGamePackage;
using VoxelBusters.NativePlugins;
using Xunit;

namespace Tests
{
    public class CrossPromotionTests
    {
        [Fact]
        public void TitleShowsDownloadedInterstitialThatOpensItsLinkAndReleasesOnClose()
        {
            // Driver.Start directly: Game.Start would close the interstitial.
            Driver d = Driver.Start(new Settings { prefsFile = Game.NewPrefs() });
            // Three seconds give the title and its interstitial time to appear.
            d.Wait(3);
            // With the interstitial up, back closes it instead of quitting, as the next assertion
            // checks.
            d.Back();
            Assert.DoesNotContain("[app] Quit", d.log);

            Assert.Null(d.Press("InterPlayButton"));
            Assert.Contains("[url] https://example.com/android/SampleApp?from=us-interstitial", d.log);

            // Closing releases both the interstitial and the banner, and its content is gone, so
            // pressing it reports not found.
            Assert.Null(d.Press("InterCloseButton"));
            var manager = Singleton<CrossPromotionManager_new>.Instance;
            Assert.Null(manager.crossIntersitial);
            Assert.Null(manager.crossBanner);
            Assert.Equal("press InterContent: not found", d.Press("InterContent"));
            // With nothing left on top, back now quits the app.
            d.Back();
            Assert.Contains("[app] Quit", d.log);
        }

        [Theory]
        [InlineData("English", "Android", "https://example.com/android/SampleApp?from=us-banner")]
        [InlineData("Korean", "iOS", "https://example.com/ios/SampleApp?from=kr-banner")]
        [InlineData("Japanese", "Android", "https://example.com/android/SampleApp?from=jp-banner")]
        public void BannerBindsTheDownloadedAppAndItsLink(string language, string platform, string link)
        {
            Driver d = Game.Start(language: language, platform: platform);
            Assert.Null(d.Press("CrossBanner"));
            Assert.Contains("[url] " + link, d.log);
        }

        [Theory]
        [InlineData("English")]
        [InlineData("Korean")]
        [InlineData("Japanese")]
        public void BannerFallsBackToTheBundledDefaultForTheLanguageWhenNothingDownloads(string language)
        {
            // A unique temp path that is never created, so nothing can be read from it.
            string nowhere = Path.Combine(Path.GetTempPath(), "no-crosspromo-" + System.Guid.NewGuid().ToString("N"));
            Driver d = Game.Start(language: language, crosspromo: nowhere);
            Assert.Null(d.Press("CrossBanner"));
            // The fallback link ends with the language name, e.g. lang=Korean for the Korean case.
            Assert.Contains("[url] https://example.com/android/DefaultApp?lang=" + language, d.log);
        }

        [Fact]
        public void BucketFilesWithWindowsLineEndsStillBindTheListedApp()
        {
            // Every file of the bucket beside the test binaries is copied into a unique temp
            // folder, keeping relative paths.
            string bucket = Path.Combine(System.AppContext.BaseDirectory, "crosspromo");
            string dir = Path.Combine(Path.GetTempPath(), "crlf-crosspromo-" + System.Guid.NewGuid().ToString("N"));
            foreach (string file in Directory.GetFiles(bucket, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(dir, Path.GetRelativePath(bucket, file));
                // The subfolder is created first, because neither File.WriteAllText nor File.Copy
                // creates missing directories.
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                // Text files get every LF turned into CRLF plus a trailing CRLF; other files are
                // copied unchanged.
                if (file.EndsWith(".txt")) { File.WriteAllText(copy, File.ReadAllText(file).Replace("\n", "\r\n") + "\r\n"); }
                else { File.Copy(file, copy); }
            }
            Driver d = Game.Start(crosspromo: dir);
            Assert.Null(d.Press("CrossBanner"));
            // With the default settings the link matches the English, Android case of the banner
            // theory.
            Assert.Contains("[url] https://example.com/android/SampleApp?from=us-banner", d.log);
        }

        [Fact]
        public void RankingButtonPrintsTheHighScoreTheRoundReported()
        {
            // A board where no 2x2 piece fits: the round ends once the change countdown runs out.
            string row = "N.N.N.N.";
            string prefs = Game.SavedRound(new[] { row, row, row, row, row, row, row, row }, new[] { 4, 4, 4 });
            // The high score is set in the store SavedRound just wrote, before the start loads it.
            Game.Change<UserInfo>(DataType.UserInfo, u => u.highScore.val = 4321);
            Driver d = Game.Start(prefs);
            Assert.Null(d.Press("RankingButton"));
            // Before any round ends, the leaderboard does not list the saved high score.
            Assert.DoesNotContain("[leaderboard] highscore WEEK: 1. Player 4321", d.log);

            Assert.Null(d.Press("PlayButton"));
            // Ten seconds let the change countdown end the round, which reports the score.
            d.Wait(10);
            d.Back();
            d.Wait(1);
            Assert.Null(d.Press("RankingButton"));
            Assert.Contains("[leaderboard] highscore WEEK: 1. Player 4321", d.log);
        }

        [Fact]
        public void SignOutSignsTheLocalUserOutAndRankingSignsInAgain()
        {
            Driver d = Game.Start();
            // The sign-out goes straight through the manager, with no button involved.
            Singleton<GameServiceManager>.Instance.SignOutGameService();
            Assert.False(NPBinding.GameServices.LocalUser.IsAuthenticated);

            Assert.Null(d.Press("RankingButton"));
            Assert.True(NPBinding.GameServices.LocalUser.IsAuthenticated);
            Assert.Contains(d.log, l => l.StartsWith("[leaderboard] highscore WEEK: "));
        }
    }
}
