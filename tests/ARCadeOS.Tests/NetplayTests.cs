/*
 * Checks NetplayService against fakes: the argument strings for hosting and joining and the config
 * files they point at, lobby parsing, and matching a lobby room to a local game. Settings come
 * from the factory given in Service, and every HTTP call goes to the answer function instead of
 * the network. Sandboxed points XDG_DATA_HOME under the test folder, which is where the config
 * files are expected.
 */
using System.Net;
using System.Text;
using ARCadeOS.Core.Model;
using ARCadeOS.Core.Netplay;
using ARCadeOS.Core.Settings;

namespace ARCadeOS.Tests;

public class NetplayTests : Sandboxed
{
    /// <summary>
    /// The entries use different shapes: ann is wrapped in "fields" with a numeric port and
    /// has_password as a string, bob is flat with the port as a string and a boolean, and the entry
    /// with an empty game_name is expected to be skipped.
    /// </summary>
    private const string Lobby = """
        [ { "fields": { "username": "ann", "game_name": "Super Mario World", "game_crc": "0ABCD123", "core_name": "Snes9x",
                        "ip": "host-a", "port": 55400, "host_method": "3", "mitm_port": 0, "has_password": "true" } },
          { "fields": { "username": "nobody", "game_name": "" } },
          { "username": "bob", "game_name": "Zelda", "ip": "host-b", "port": "0", "mitm_ip": "relay", "mitm_port": 55500,
            "has_password": false } ]
        """;

    private static NetplayService Service(Func<HttpRequestMessage, HttpResponseMessage> answer, NetplaySettings? s = null) =>
        new(() => s ?? new NetplaySettings(), new HttpClient(new FakeHandler(answer)));

    [Fact]
    public void Host_and_join_arguments_carry_their_config_files()
    {
        // The nickname's quotes are expected to be stripped ("Al Ace"), and port 0 falls back to
        // 55435 in both host and join arguments.
        var s = new NetplaySettings { Nickname = "Al \"Ace\"", SyncFrames = 2, Port = 0, UseRelay = false };
        // Building arguments must not use HTTP; the handler throws if it is reached.
        var svc = Service(_ => throw new HttpRequestException(), s);

        string cfg = Path.Combine(P("xdg"), "ARCadeOS", "data", "netplay-host.cfg");
        Assert.Equal($"--host --port 55435 --nick \"Al Ace\" --frames 2 --appendconfig \"{cfg}\"", svc.BuildHostArgs(" pw "));
        Assert.Contains("netplay_use_mitm_server = \"false\"\n", File.ReadAllText(cfg));
        // The password " pw " is written trimmed.
        Assert.Contains("netplay_password = \"pw\"", File.ReadAllText(cfg));

        // A blank password adds no --appendconfig, and an explicit port such as 4000 is kept.
        Assert.Equal("--connect \"host.example\" --port 4000 --nick \"Al Ace\" --frames 2", svc.BuildJoinArgs("host.example", 4000, "  "));
        string join = svc.BuildJoinArgs("host.example", 0, "secret");
        Assert.EndsWith($"--appendconfig \"{Path.Combine(P("xdg"), "ARCadeOS", "data", "netplay-join.cfg")}\"", join);
        Assert.Contains("--port 55435", join);
    }

    [Fact]
    public async Task Lobby_rooms_are_read_and_an_unreachable_lobby_gives_nothing()
    {
        var svc = Service(_ => FakeHandler.Ok(Encoding.UTF8.GetBytes(Lobby)));
        var rooms = await svc.FetchRoomsAsync();

        Assert.Equal(new[] { "ann", "bob" }, rooms.Select(r => r.Username));
        // ann keeps its own host and port, and the string "true" reads as a password flag.
        Assert.Equal(("host-a", 55400, true, true), (rooms[0].ConnectHost, rooms[0].ConnectPort, rooms[0].IsRelay, rooms[0].HasPassword));
        Assert.Equal(("relay", 55500, false), (rooms[1].ConnectHost, rooms[1].ConnectPort, rooms[1].HasPassword));
        Assert.True(await svc.IsLobbyReachableAsync());

        var down = Service(_ => throw new HttpRequestException("no route"));
        Assert.Empty(await down.FetchRoomsAsync());
        Assert.False(await down.IsLobbyReachableAsync());
        // A 503 counts as unreachable, and a body that is an object instead of an array yields no
        // rooms.
        Assert.False(await Service(_ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)).IsLobbyReachableAsync());
        Assert.Empty(await Service(_ => FakeHandler.Ok("{}"u8.ToArray())).FetchRoomsAsync());
    }

    [Fact]
    public void Rooms_match_local_games_by_crc_then_title_among_netplay_games_only()
    {
        byte[] rom = Encoding.ASCII.GetBytes("123456789");
        Assert.Equal("CBF43926", NetplayService.Crc32(rom));
        string romPath = Write("roms/smw.sfc", "123456789");
        Game Make(string title, string cmd, string path)
        {
            var g = new Game(title) { LaunchCmd = cmd };
            g.Files.Add(new GameFile(path, g));
            return g;
        }
        var ra = "\"C:/RetroArch/retroarch.exe\" -L \"cores/snes9x_libretro.dll\" \"{file.path}\"";
        var games = new[]
        {
            Make("Other Name", ra, romPath),
            Make("Street Fighter II: Turbo", ra, Write("roms/sf2.sfc", "sf2")),
            Make("Zelda", "mame {file.path}", Write("roms/zelda.sfc", "z")),
        };

        // The room's lower-case CRC still matches, so the comparison ignores case, and the CRC
        // match wins even though the titles differ.
        var byCrc = NetplayService.MatchLocalGame(new NetplayRoom { GameName = "x", GameCrc = "cbf43926" }, games);
        Assert.Equal((romPath, true), (byCrc.File!.Path, byCrc.CrcMatch));
        var byTitle = NetplayService.MatchLocalGame(new NetplayRoom { GameName = "street fighter 2 turbo", GameCrc = "00000001" }, games);
        Assert.Null(byTitle.File);
        // Case, hyphens and the colon are ignored when titles are compared.
        byTitle = NetplayService.MatchLocalGame(new NetplayRoom { GameName = "STREET-FIGHTER II turbo" }, games);
        Assert.Equal(("sf2", false), (Path.GetFileNameWithoutExtension(byTitle.File!.Path), byTitle.CrcMatch));
        // Zelda's launch command is not a netplay one, so it is left out even with an exact title.
        Assert.Null(NetplayService.MatchLocalGame(new NetplayRoom { GameName = "Zelda" }, games).File);
        Assert.Null(NetplayService.MatchLocalGame(new NetplayRoom { GameName = "!!" }, games).File);
        Assert.False(NetplayService.IsNetplayCommand("retroarch \"{file.path}\""));
    }
}
