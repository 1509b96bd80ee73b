using Xunit;

public class MenuTests
{
    [Fact]
    public void HostingALanLobbyShowsTheHostsPlayer()
    {
        NetworkGamePlayer player = World.Host("Chef");
        Assert.NotNull(player);
        Assert.Equal(0, player.PlayerNumber);
        Assert.Equal("Chef", player.DisplayName);
    }
}
