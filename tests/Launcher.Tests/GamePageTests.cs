/*
 * Builds the launcher on the headless platform and walks its element tree to check what the game
 * page holds and how the main page lays out its tabs. Both tests go through StartApp, which saves
 * the given settings before it constructs App.
 */
using System.Linq;
using Launcher.Models;
using Launcher.Views;
using Xamarin.Forms;
using Xunit;
using static Launcher.Tests.TestPlatform;

namespace Launcher.Tests
{
    public class GamePageTests
    {
        [Fact]
        public void TheGamePageHoldsEveryPaneAndShowsTheVersion()
        {
            var page = (GamePage)StartApp(new SettingsModel()).MainPage;
            var elements = Descendants(page).ToList();
            foreach (var type in new[] { typeof(NavigationView), typeof(MiniAccountView), typeof(AlertView), typeof(VideoView),
                typeof(MiniNewsView), typeof(TwitterView), typeof(ServerSelectView), typeof(UpdateGameView),
                typeof(SettingsView), typeof(LauncherUpdateView), typeof(UpdateLauncherView) })
                Assert.Contains(elements, e => e.GetType() == type);
            // Exactly two images take their source from a stream; images with file or URI sources
            // are not counted.
            Assert.Equal(2, elements.OfType<Image>().Count(i => i.Source is StreamImageSource));
            Assert.Equal("1.0.0", GameModel.Version);
            Assert.Contains(elements.OfType<Label>(), l => l.Text == GameModel.Version);
        }

        [Fact]
        public void MainPageBuildsItsFourTabs()
        {
            StartApp(new SettingsModel());
            // StartApp runs first so the platform and services are ready before MainPage is built
            // directly; each tab is a NavigationPage whose RootPage holds the page it shows.
            var tabs = new MainPage().Children.Cast<NavigationPage>().ToList();
            Assert.Equal(new[] { "Game", "News", "Shop", "Report Issue" }, tabs.Select(t => t.Title));
            Assert.IsType<GamePage>(tabs[0].RootPage);
            Assert.All(tabs.Skip(1), t => Assert.IsType<NewsPage>(t.RootPage));
        }
    }
}
