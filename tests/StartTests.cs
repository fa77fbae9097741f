using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void SkipMakesAGuestAndTheMainScreenShowsIt()
    {
        Game game = new Game();
        game.RunUntilShown("btnSkip");
        game.Click("btnSkip");
        game.RunUntilMain();
        Assert.Equal("ID " + Player.Mine.No, game.Text("GameStartPanel/ID"));
        Assert.Equal(Player.Mine.Name, game.Text("GameStartPanel/name"));
        Assert.Equal(Player.Mine.Coins.ToString(), game.Text("GameStartPanel/money"));
    }
}
