using Xunit;

namespace Tests
{
    public class SmokeTests
    {
        [Fact]
        public void SavedRoundContinues()
        {
            var d = Game.Start(Game.SavedRound(new[] { "........", "........", "........", "........", "........", "........", "........", "NNNNNNN." }, new[] { 0, 1, 4 }));
            d.Press("PlayButton");
            d.Wait(1.5f);
            string board = d.Board();
            System.Console.WriteLine(board);
            Assert.Contains("NNNNNNN.", board);
        }
    }
}
