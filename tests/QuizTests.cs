/*
 * Drives the quiz example end to end through the text console: each test types commands with `Do`
 * and checks the rendered screen, the Photon room and player properties, the PlayFab player record
 * and the saved results file. The constructor gives every test a fresh start by leaving any room,
 * clearing local custom properties and reloading the scene. All tests share Photon's static state,
 * so parallel runs are turned off. `EnterRoom` and `PlayToResults` are shared step sequences that
 * other tests build on.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using PlayFab;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the example's scene as a person would from the console, on a fresh start.
public class QuizTests
{
    public QuizTests()
    {
        // The Photon state is static and outlives each test instance, so a room left over from the
        // previous test has to be left before the scene is rebuilt.
        if (PhotonNetwork.CurrentRoom != null) PhotonNetwork.LeaveRoom();
        PhotonNetwork.LocalPlayer.CustomProperties.Clear();
        Engine.Load(Example.BuildScene);
        // One frame lets the freshly loaded scene run its first update before any command is sent.
        Engine.Frame();
    }

    /// <summary>
    /// Commands run strictly in order, and only the screen after the last one is returned, so
    /// checks see the state after the whole sequence.
    /// </summary>
    static string Do(params string[] commands)
    {
        foreach (string command in commands) Example.Execute(command);
        return Example.Screen();
    }

    static string EnterRoom(string code = "1001") => Do($"type {code}", "click login", "click public");

    // Capitals: a right answer with 25 seconds left, a question left to run out, a wrong answer; then the countdown.
    static string PlayToResults(string code = "1001")
    {
        EnterRoom(code);
        // "wait 3" covers the "Starting in 3..." countdown; the expected scores fit five points
        // per second left, so 25 seconds gives 125.
        return Do("click start", "wait 5", "pick 2", "click next", "wait 30", "pick 1", "click next", "wait 3");
    }

    [Fact]
    public void LoginChecksTheCodeThenSignsInAndOpensTheLobby()
    {
        Assert.Contains("Input box is empty", Do("click login"));
        // 9999 is rejected, while 1001 to 1004 are accepted across the tests.
        Assert.Contains("Invalid Code", Do("type 9999", "click login"));
        Assert.Contains("== Lobby panel ==", Do("type 1003", "click login"));
        Assert.Equal("1003", PhotonNetwork.NickName);
        Assert.Equal("1003", PlayFabClientAPI.Player.DisplayName);
    }

    [Fact]
    public void PrivateJoinsTheChosenQuizRoomHiddenAndWithoutTheTabButton()
    {
        // The asterisk marks the selected quiz, and Capitals is selected by default.
        Assert.Contains("*1. Capitals  2. Science", Do("type 1001", "click login"));
        string screen = Do("choose 2", "click private");
        Assert.Contains("== Room panel ==\nScience\n1001\npicture: ", screen);
        Assert.DoesNotContain("<tab>", screen);
        // A private room takes the quiz's name, holds four players and is hidden from the room
        // list.
        Assert.Equal(("Science", 4, false), (PhotonNetwork.CurrentRoom.Name, PhotonNetwork.CurrentRoom.MaxPlayers, PhotonNetwork.CurrentRoom.IsVisible));
    }

    [Fact]
    public void StartInAPublicRoomOpensTheFirstQuestionWithItsAnswersAndTimer()
    {
        Assert.Contains("<tab>", EnterRoom());
        Assert.True(PhotonNetwork.CurrentRoom.IsVisible);
        Assert.Contains("== Quiz panel ==\nWhat is the capital of France?\nTime: 30\n( ) 1. Berlin\n( ) 2. Paris\n( ) 3. Rome\n( ) 4. Madrid\n<next>", Do("click start"));
    }

    [Fact]
    public void AnsweringScoresTheSecondsLeftAndFinishesAfterTheLastQuestion()
    {
        EnterRoom();
        // Next with no answer keeps the same question, and the timer still reads 30 because no
        // time has passed.
        Assert.Contains("What is the capital of France?\nTime: 30\n", Do("click start", "click next"));
        Assert.Contains("Please pick an answer", Example.Screen());
        Do("wait 5", "pick 2", "click next");
        Assert.Equal(125f, PhotonNetwork.LocalPlayer.CustomProperties["Score"]);
        // Letting the 30 second timer run out moves on to the next question without scoring.
        Assert.Contains("What is the capital of Canada?", Do("wait 30"));
        Assert.Contains("== Waiting panel ==", Do("pick 1", "click next"));
        Assert.Equal(true, PhotonNetwork.LocalPlayer.CustomProperties["IsMCQFinished"]);
        Assert.Equal(125f, PhotonNetwork.LocalPlayer.CustomProperties["Score"]);
    }

    [Fact]
    public void ResultsWaitForEveryPlayerInTheRoomAndRankTheGroup()
    {
        EnterRoom();
        Player other = PhotonNetwork.CurrentRoom.AddPlayer("1002");
        Player leaver = PhotonNetwork.CurrentRoom.AddPlayer("1003");
        // Answering without waiting gives 150 for each right answer, so two right answers make
        // 300.
        Do("click start", "pick 2", "click next", "pick 2", "click next", "pick 3", "click next");
        string screen = Do("wait 10");
        Assert.Contains("== Waiting panel ==\n1/3 players finished", screen);
        // There is one "completed" entry per finished player, so only the local player is counted
        // here.
        Assert.Single(Regex.Matches(screen, "completed"));

        other.SetCustomProperties(new Hashtable { { "Score", 500f }, { "IsMCQFinished", true } });
        Assert.Contains("2/3 players finished", Do("wait 1"));

        // A player who leaves unfinished is no longer waited for.
        PhotonNetwork.CurrentRoom.RemovePlayer(leaver);
        // A frame is needed so the waiting panel notices the departure before the screen is read.
        Engine.Frame();
        screen = Example.Screen();
        Assert.Contains("Starting in 3...", screen);
        Assert.Equal(2, Regex.Matches(screen, "completed").Count);
        // The group ranking is sorted by score, highest first.
        Assert.Contains("== Results panel ==\nQ1: Answer 2 - Right\nQ2: Answer 2 - Wrong\nQ3: Answer 3 - Right\nGroup Results:\n1002: 500\n1001: 300\n", Do("wait 3"));
    }

    [Fact]
    public void ResultsAreShownSavedToAFileAndSentToPlayFabOnce()
    {
        string folder = Path.Combine(Application.persistentDataPath, "Results");
        // Removing old results keeps `Assert.Single` to the file written by this run.
        if (Directory.Exists(folder)) Directory.Delete(folder, true);

        // The question that ran out shows as answer 0.
        Assert.Contains("Q1: Answer 2 - Right\nQ2: Answer 0 - Wrong\nQ3: Answer 1 - Wrong\nGroup Results:\n1004: 125\n", PlayToResults("1004"));
        Assert.Contains("Student ID: 1004\nMCQ Name: Capitals\nTotal Correct: 1\n\nQ1: Right\nQ2: Wrong\nQ3: Wrong", File.ReadAllText(Assert.Single(Directory.GetFiles(folder))));
        Assert.Equal(new[] { "1004", "1", "Capitals", "Right", "Wrong", "Wrong" },
            new[] { "StudentID", "TotalCorrect", "MCQName", "Q1", "Q2", "Q3" }.Select(key => PlayFabClientAPI.Player.Data[key]));

        Directory.Delete(folder, true);
        Do("wait 10");
        // The folder is not rebuilt after further time passes, so the results are written only
        // once.
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public void PlayAgainReturnsToTheLobbyWithNoPropertiesForAnotherQuiz()
    {
        PlayToResults();
        Assert.Contains("== Lobby panel ==", Do("click play again"));
        Assert.Null(PhotonNetwork.CurrentRoom);
        Assert.True(PhotonNetwork.InLobby);
        // The score and finished flag are cleared so the next quiz starts from zero.
        Assert.Empty(PhotonNetwork.LocalPlayer.CustomProperties);
        Assert.Contains("== Quiz panel ==\nWhat is the capital of France?\nTime: 30\n", Do("click public", "click start"));
    }

    [Fact]
    public void EffectButtonSpawnsAnEffectThatLastsFiveSeconds()
    {
        EnterRoom();
        Assert.Matches(@"effect: Effect[1-4]\(Clone\)", Do("click effect"));
        Assert.Contains("effect: ", Do("wait 4.75"));
        // The effect is still present at 4.75 seconds and gone at exactly 5.
        Assert.DoesNotContain("effect: ", Do("wait 0.25"));
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        PlayToResults();
        Do("click quit");
        // The engine only records that a quit was requested, which the test reads back.
        Assert.True(Engine.quit);
    }
}
