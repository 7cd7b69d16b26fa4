using Attraction;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Attraction.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        [Fact]
        public void TitleScreenLeadsThroughTheSplashScreensToTheMainMenu()
        {
            using (Game1 game = GameRunner.Start())
            {
                MenuSystem menus = game.GameMenuSystem;
                Assert.Contains("Press Enter", GameRunner.Items(menus.ActiveMenu));

                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 1);
                Menu logo = menus.ActiveMenu;
                Assert.Equal(new[] { "", "" }, GameRunner.Items(logo));

                GameRunner.Idle(game, 4.5);
                Menu tech = menus.ActiveMenu;
                Assert.NotSame(logo, tech);

                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 0.5);
                Assert.NotSame(tech, menus.ActiveMenu);

                GameRunner.Press(game, Keys.Enter);
                GameRunner.Idle(game, 0.5);
                Assert.Same(menus._mainMenu, menus.ActiveMenu);
                Assert.Equal(new[] { "New Game", "Level Select", "Options", "Exit" }, GameRunner.Items(menus._mainMenu));
            }
        }
    }
}
