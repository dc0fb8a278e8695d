using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class SongsTests : IDisposable
{
    const string Songs = "Canvas/Fullscreen/SongsMain(Clone)";
    readonly GameServer.LoopbackServer server = new GameServer.LoopbackServer();

    public SongsTests()
    {
        Engine.Reset();
        WWW.HostMap.Clear();
        Player.Session.MapHosts(server.HostMap);
    }

    public void Dispose()
    {
        WWW.HostMap.Clear();
        server.Dispose();
    }

    /// <summary>The songs screen, opened past the install-source check that hides its tab here.</summary>
    static void OpenSongs()
    {
        Engine.Run("call GUIStarterAndLoader ProcessMenu Songs");
        Engine.RunUntil(() => SongDataManager.Instance != null && !SongDataManager.Instance.RefreshingSongsFromServer && SongDataManager.Instance.SyllabusSongs.Count > 0);
        EngineLoop.RunSeconds(1f);
    }

    [Fact]
    public void TheSongListIsDownloadedAndShownWithLevelsAndSavedStars()
    {
        Engine.StartGame();
        PlayerPrefs.SetInt("song_riff2", 2);

        OpenSongs();

        Assert.Equal(new[] { "Stand-in Riff", "Stand-in Riff Slow", "Stand-in Riff Again" },
            Enumerable.Range(0, 3).Select(i => GameObject.Find(Songs + "/songsTitle" + i).GetComponent<Text>().text));
        Assert.Equal("3", GameObject.Find(Songs + "/levelIcon1/levelText").GetComponent<Text>().text);
        Assert.Equal(new[] { true, true, false }, Enumerable.Range(3, 3).Select(i => GameObject.Find(Songs + "/songsStars" + i).activeSelf));
        Assert.False(GameObject.Find(Songs + "/songsStars0").activeSelf);
        var slow = SongDataManager.Instance.SyllabusSongs[1];
        Assert.EndsWith("/testsongs/riff.gp4?version=2", slow.GuitarProURL);
        Assert.Equal(SongDefinition.SongType.GuitarTunaSkilltestSong, SongDataManager.Instance.SyllabusSongs[3].Type);
    }

    [Fact]
    public void TheServersCopyTextReplacesTheLabel()
    {
        Engine.StartGame();

        OpenSongs();

        Assert.Equal("More songs soon", GameObject.Find(Songs + "/moreSongs").GetComponent<Text>().text);
    }
}
