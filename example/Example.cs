// The example does the engine's part that Unity and a scene would: it builds the one scene in code, sets the
// serialized fields as the inspector would, and lets a person act on it from the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stands in for the player and the inspector: each console command acts on the first matching
/// control among the visible objects, then one frame runs, and Screen prints the result again.
/// </summary>
public static class Example
{
    public static void Main()
    {
        // Load only records BuildScene and asks for a load; nothing is built until the Frame that
        // follows.
        Engine.Load(BuildScene);
        // That first frame builds the scene and calls Start on every component, so listeners that
        // scripts add in Start, such as the room's start button, exist before the first command.
        Engine.Frame();
        Console.Write(Screen());
        string line;
        // The loop stops when input ends, since ReadLine then gives null, or once Engine.quit is
        // set, as Application.Quit does.
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            try
            {
                Execute(line);
            }
            catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is ArgumentException)
            {
                // The filter takes what a bad command raises: First with no match throws
                // InvalidOperationException, ElementAt out of range throws
                // ArgumentOutOfRangeException (an ArgumentException), a non-number throws
                // FormatException, and an unknown verb throws ArgumentException; the same types
                // thrown inside game code land here too, and any other exception ends the program.
                Console.WriteLine("Not on this panel: " + line);
            }
            if (!Engine.quit) Console.Write(Screen());
        }
    }

    // type TEXT, choose N (dropdown option), pick N (answer), click NAME (button), wait SECONDS (game time).
    public static void Execute(string command)
    {
        // Splitting into at most two parts keeps spaces in the argument: "type ab cd" gives "type"
        // and "ab cd", and a bare verb gets an empty argument.
        string[] words = command.Trim().Split(' ', 2);
        string argument = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "type": Visible<TMP_InputField>().First().text = argument; break;
            // Options are numbered from 1 on screen and from 0 in the dropdown, so "choose 2" sets
            // value 1.
            case "choose": Visible<TMP_Dropdown>().First().value = int.Parse(argument) - 1; break;
            // Toggles are counted over all visible toggles in scene order, which is the order
            // Screen numbers them in; a flip always changes isOn, so onValueChanged fires every
            // time.
            case "pick": Toggle toggle = Visible<Toggle>().ElementAt(int.Parse(argument) - 1); toggle.isOn = !toggle.isOn; break;
            // Buttons are matched by the GameObject name that Screen shows between angle brackets,
            // as in "click next".
            case "click": Visible<Button>().First(button => button.gameObject.name == argument).onClick.Invoke(); break;
            // Advance runs its own frames of 0.25 s until the clock reaches the target, so no
            // extra frame follows: "wait 1" runs four frames and "wait 0.1" runs one.
            case "wait": Engine.Advance(float.Parse(argument)); return;
            default: throw new ArgumentException(command);
        }
        // A frame with no time passing delivers the callbacks the action queued, such as Photon
        // reports, and calls Start on any components it created.
        Engine.Frame();
    }

    /// <summary>
    /// Only components of objects whose every ancestor is active are included, in depth-first scene
    /// order and then the instantiated roots, so controls on hidden panels are never matched.
    /// </summary>
    static IEnumerable<T> Visible<T>() => Engine.Components().OfType<T>();

    // What the visible panels show, a line an object.
    public static string Screen()
    {
        StringBuilder screen = new StringBuilder();
        // Answers are numbered from 1 in the order their toggles appear, and pick takes the same
        // numbers.
        int answer = 0;
        foreach (GameObject obj in Engine.Objects())
        {
            // Tags are stripped from text lines, so "<b>Score</b>" shows as "Score"; a root whose
            // name starts with Effect, as Instantiate with a position makes one, shows as an
            // effect.
            string line = obj.name.EndsWith(" panel") ? $"== {obj.name} =="
                : obj.GetComponent<Button>() != null ? $"<{obj.name}>"
                : obj.GetComponent<Toggle>() is Toggle toggle ? $"{(toggle.isOn ? "(x)" : "( )")} {++answer}. {toggle.gameObject.GetComponentInChildren<TMP_Text>().text}"
                : obj.GetComponent<TMP_InputField>() is TMP_InputField input ? $"input: {input.text}_"
                : obj.GetComponent<TMP_Dropdown>() is TMP_Dropdown dropdown ? string.Join("  ", dropdown.options.Select((option, i) => $"{(i == dropdown.value ? "*" : "")}{i + 1}. {option.text}"))
                : obj.GetComponent<PlayerAvatarScript>() is PlayerAvatarScript avatar ? $"avatar {avatar.AvatarImage.sprite?.name}{(avatar.AvatarImage.color == avatar.CompletedColor ? " (completed)" : "")}"
                : obj.GetComponent<Image>() is Image image ? $"picture: {image.sprite?.name}"
                : obj.GetComponent<TMP_Text>() is TMP_Text text && obj.transform.parent.GetComponent<Toggle>() == null ? Regex.Replace(text.text, "<.*?>", "")
                : obj.transform.parent == null && obj.name.StartsWith("Effect") ? $"effect: {obj.name}"
                : "";
            // Objects that match no test give an empty line, which is dropped here.
            if (line.Trim() != "") screen.AppendLine(line.TrimEnd());
        }
        return screen.ToString();
    }

    /// <summary>
    /// Engine calls this on every load, including SceneManager.LoadScene, so each load gets a fresh
    /// hierarchy.
    /// </summary>
    public static GameObject BuildScene()
    {
        GameObject scene = new GameObject("Scene");
        GameObject managers = Child(scene, "Managers");
        GameObject canvas = Child(scene, "Canvas");

        GameObject login = Child(canvas, "Login panel");
        Text(login, "Enter your student code");
        TMP_InputField codeInput = Add<TMP_InputField>(login, "Code");
        TextMeshProUGUI loginWarning = Add<TextMeshProUGUI>(login, "Warning");
        Button loginButton = Add<Button>(login, "login");

        GameObject lobby = Child(canvas, "Lobby panel");
        Text(lobby, "Choose a quiz");
        TMP_Dropdown quizzes = Add<TMP_Dropdown>(lobby, "Quizzes");
        Button publicButton = Add<Button>(lobby, "public");
        Button privateButton = Add<Button>(lobby, "private");

        GameObject room = Child(canvas, "Room panel");
        TMP_Text roomName = Add<TMP_Text>(room, "Room name");
        TMP_Text playerName = Add<TMP_Text>(room, "Player name");
        Image thumbnail = Add<Image>(room, "Thumbnail");
        Button startButton = Add<Button>(room, "start");
        Button effectButton = Add<Button>(room, "effect");
        Button tabButton = Add<Button>(room, "tab");

        GameObject mcq = Child(canvas, "Quiz panel");
        TMP_Text question = Add<TMP_Text>(mcq, "Question");
        TMP_Text timer = Add<TMP_Text>(mcq, "Timer");
        GameObject answers = Child(mcq, "Answers");
        TMP_Text mcqWarning = Text(mcq, "Please pick an answer");
        // While inactive, the warning is left out both of Screen and of the controls that commands
        // can reach.
        mcqWarning.gameObject.SetActive(false);
        Button nextButton = Add<Button>(mcq, "next");

        GameObject waiting = Child(canvas, "Waiting panel");
        TMP_Text progress = Add<TMP_Text>(waiting, "Progress");

        GameObject results = Child(canvas, "Results panel");
        TMP_Text resultsText = Add<TMP_Text>(results, "Results");
        TMP_Text groupResultsText = Add<TMP_Text>(results, "Group results");
        Button playAgainButton = Add<Button>(results, "play again");
        Button quitButton = Add<Button>(results, "quit");

        GameObject avatars = Child(canvas, "Avatars");

        // The prefabs are assets, outside the scene.
        GameObject answerToggle = new GameObject("Answer");
        // Because these objects sit under no root, Engine.Objects never lists them, so they are
        // neither shown nor Started; only their Instantiate copies are.
        answerToggle.AddComponent<Toggle>();
        Add<TMP_Text>(answerToggle, "Label");
        GameObject avatar = new GameObject("Avatar");
        avatar.AddComponent<PlayerAvatarScript>().AvatarImage = avatar.AddComponent<Image>();

        // All the managers share one GameObject, so each photonView finds the one PhotonView, and
        // an RPC reaches the [PunRPC] method of that name on any of them; Start runs in the order
        // the components are added here.
        PanelManager panelManager = managers.AddComponent<PanelManager>();
        LoginManager loginManager = managers.AddComponent<LoginManager>();
        managers.AddComponent<PlayfabManager>();
        LobbyManager lobbyManager = managers.AddComponent<LobbyManager>();
        RoomManager roomManager = managers.AddComponent<RoomManager>();
        MCQManager mcqManager = managers.AddComponent<MCQManager>();
        ResultsManager resultsManager = managers.AddComponent<ResultsManager>();
        ParticleEffectManager particleEffectManager = managers.AddComponent<ParticleEffectManager>();
        CloseApplication closeApplication = managers.AddComponent<CloseApplication>();
        managers.AddComponent<PhotonView>();

        // Each name must match a non-public field of that component's class, and each value must
        // fit that field's type.
        Set(panelManager, ("loginPanel", login), ("lobbyPanel", lobby), ("roomPanel", room), ("mcqPanel", mcq), ("waitingPanel", waiting), ("resultsPanel", results));
        Set(loginManager, ("inputField", codeInput), ("warningText", loginWarning), ("panelManager", panelManager));
        Set(lobbyManager, ("mcqDropdown", quizzes), ("publicButton", publicButton), ("privateButton", privateButton), ("panelManager", panelManager), ("roomManager", roomManager), ("tabButton", tabButton.gameObject));
        Set(roomManager, ("roomNameText", roomName), ("playerNameText", playerName), ("playerThumbnail", thumbnail), ("startButton", startButton), ("panelManager", panelManager), ("mcqManager", mcqManager));
        Set(mcqManager, ("questionText", question), ("timerText", timer), ("answerTogglePrefab", answerToggle), ("answerContainer", answers.transform), ("nextButton", nextButton),
            ("warningText", mcqWarning), ("progressText", progress), ("panelManager", panelManager), ("resultsManager", resultsManager),
            ("playerAvatarContainer", avatars.transform), ("playerAvatarPrefab", avatar));
        Set(resultsManager, ("resultsText", resultsText), ("groupResultsText", groupResultsText));
        Set(particleEffectManager, ("triggerEffectButton", effectButton));

        // The buttons that no script wires, wired as the inspector would.
        loginButton.onClick.AddListener(loginManager.OnLoginButtonClicked);
        nextButton.onClick.AddListener(mcqManager.OnNextButtonClicked);
        playAgainButton.onClick.AddListener(resultsManager.ReloadMCQ);
        quitButton.onClick.AddListener(closeApplication.CloseApp);
        return scene;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        return child;
    }

    static T Add<T>(GameObject parent, string name) where T : Component, new() => Child(parent, name).AddComponent<T>();

    static TMP_Text Text(GameObject parent, string text)
    {
        TMP_Text label = Add<TMP_Text>(parent, text);
        label.text = text;
        return label;
    }

    /// <summary>
    /// GetField with these flags skips the private fields of base classes; a name it cannot find
    /// gives null and throws NullReferenceException, and a value of the wrong type makes SetValue
    /// throw ArgumentException.
    /// </summary>
    static void Set(Component component, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields)
        {
            component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        }
    }
}
