using GloryToRome.Engine.Models;

namespace GloryToRome.Tests.Engine;

public class WholeGameTests
{
    private sealed class ResultScreen : NullScreenManager, IScreenManager
    {
        public GameResult? Result { get; private set; }
        void IScreenManager.ShowGameResult(GameResult result, GameState game) => Result = result;
    }

    [Theory]
    [InlineData(GameVersion.Republic, true, 3)]
    [InlineData(GameVersion.Imperium, false, 4)]
    public void AGameSetUpAndRunPlaysToAResult(GameVersion version, bool buildingPowers, int players)
    {
        for (var seed = 1; seed <= 5; seed++)
        {
            var names = Enumerable.Range(1, players).Select(i => "P" + i).ToArray();
            var game = GameSetup.CreateGame(names, version, new Random(seed), buildingPowersEnabled: buildingPowers);
            var inputs = names.Select((_, i) => (IGameInput)new EngineGameInput(new ScriptedChannel(seed * 10 + i), new PlainLabelFormatter())).ToList();
            var screen = new ResultScreen();

            new GameLoop(game, new TurnManager(game), new ActionDispatcher(), new PlayerRoutedGameInput(inputs), screen).Run();

            Assert.True(game.IsGameOver);
            Assert.NotNull(screen.Result);
            Assert.Equal(game.EndReason, screen.Result!.EndReason);
            Assert.IsType<GameOverEvent>(game.ActionLog.Events[^1]);
            if (!buildingPowers)
                Assert.All(screen.Result.PlayerScores, s => Assert.Equal(0, s.BuildingBonusVp));
        }
    }
}
