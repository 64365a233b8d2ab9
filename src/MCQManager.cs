/*
 * Runs one timed multiple-choice test for the local player and coordinates its end with the others
 * in the Photon room. StartMCQ loads the questions from a JSON resource, shows the first one with
 * answer toggles and a 30 second countdown, and draws one avatar per room player. Each Next click
 * or timeout records an answer and advances, while the running score and a finished flag are
 * published as player custom properties. When every player's properties show finished, a three
 * second countdown leads to per-question results and a score table handed to ResultsManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;
using ExitGames.Client.Photon.StructWrapping;
using Photon.Realtime;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class MCQManager : MonoBehaviourPunCallbacks
{
    [SerializeField] private TMP_Text questionText;
    [SerializeField] private TMP_Text timerText;
    [SerializeField] private GameObject answerTogglePrefab;
    [SerializeField] private Transform answerContainer;
    [SerializeField] private Button nextButton;
    [SerializeField] private TMP_Text warningText;
    [SerializeField] private TMP_Text progressText;
    [SerializeField] private PanelManager panelManager;
    [SerializeField] private ResultsManager resultsManager;

    /// <summary>
    /// Set by LoadQuestions; null until StartMCQ has loaded a test.
    /// </summary>
    private List<Question> questions;
    private int currentQuestionIndex = 0;
    private List<UnityEngine.UI.Toggle> currentAnswerToggles = new List<UnityEngine.UI.Toggle>();
    /// <summary>
    /// -1 means no toggle is chosen for the current question; Next refuses to advance while it
    /// holds -1.
    /// </summary>
    private int selectedAnswerIndex = -1;
    /// <summary>
    /// Whole seconds left on the current question, counted down by QuestionTimerCountdown and used
    /// as the score multiplier.
    /// </summary>
    private float remainingTime;
    private float totalScore = 0f;
    /// <summary>
    /// One entry per question in order: the chosen toggle index, or -1 when the question timed out.
    /// </summary>
    private List<int> selectedAnswers = new List<int>();
    private string studentID;
    private string mcqName;
    private float questionTimeLimit = 30f;
    private Coroutine questionTimerCoroutine;

    private int playersFinished = 0;
    private bool isFinished = false;

    [SerializeField] private Transform playerAvatarContainer;
    [SerializeField] private GameObject playerAvatarPrefab;

    private Coroutine resultsDelayCoroutine;

    /// <summary>
    /// mcqName must name a TextAsset under Resources/json; the same name is later passed to
    /// ResultsManager for saving.
    /// </summary>
    public void StartMCQ(string mcqName, string studentID)
    {
        this.mcqName = mcqName;
        this.studentID = studentID;

        LoadQuestions(mcqName);
        DisplayPlayerAvatars();
    }

    private void LoadQuestions(string mcqName)
    {
        TextAsset mcqJson = Resources.Load<TextAsset>("json/" + mcqName);

        if (mcqJson != null)
        {
            QuestionList questionList = JsonUtility.FromJson<QuestionList>(mcqJson.text);
            questions = new List<Question>(questionList.questions);
            // Uses currentQuestionIndex, which is 0 on a fresh component; showing the question
            // also starts its timer.
            DisplayQuestion(currentQuestionIndex);
        }
        else
        {
            Debug.LogError("Failed to load MCQ questions: " + mcqName);
        }
    }

    private void DisplayQuestion(int index)
    {
        questionText.text = questions[index].questionText;
        CreateAnswerToggles(questions[index].answers);
        StartQuestionTimer();
    }

    /// <summary>
    /// Four positions in a two-by-two grid; any further answers repeat the grid lower down.
    /// </summary>
    private Vector3[] toggleSpawnPoints = new Vector3[] {
        new Vector3(-900, 150, 0),
        new Vector3(0, 150, 0),
        new Vector3(-900, -100, 0),
        new Vector3(0, -100, 0)
    };

    private void CreateAnswerToggles(string[] answers)
    {
        // Old toggles are destroyed and the selection reset, so a choice from the previous
        // question cannot carry over.
        foreach (var toggle in currentAnswerToggles)
        {
            Destroy(toggle.gameObject);
        }
        currentAnswerToggles.Clear();
        selectedAnswerIndex = -1;

        for (int i = 0; i < answers.Length; i++)
        {
            GameObject toggleObj = Instantiate(answerTogglePrefab, answerContainer);

            // Every four answers shift the grid down 500 units; for i = 5 the position is
            // (0,150,0) plus (0,-500,0), giving (0,-350,0).
            toggleObj.transform.localPosition = toggleSpawnPoints[i % toggleSpawnPoints.Length] + new Vector3(0, -500 * (i / toggleSpawnPoints.Length), 0);

            toggleObj.GetComponentInChildren<TMP_Text>().text = answers[i];
            UnityEngine.UI.Toggle toggle = toggleObj.GetComponent<UnityEngine.UI.Toggle>();
            // Copying the loop variable gives each listener its own index; the for-loop variable
            // is shared, so capturing i directly would make every toggle report answers.Length.
            int index = i;
            // Only a toggle being turned on updates the selection, so the most recently
            // switched-on toggle wins.
            toggle.onValueChanged.AddListener((isOn) => { if (isOn) OnAnswerSelected(index); });
            currentAnswerToggles.Add(toggle);
        }
    }
    public void OnNextButtonClicked()
    {
        if (selectedAnswerIndex == -1)
        {
            warningText.gameObject.SetActive(true);
            return;
        }

        warningText.gameObject.SetActive(false);

        // A question may list several correct indices; the answer counts if it matches any of
        // them.
        bool isCorrect = System.Array.IndexOf(questions[currentQuestionIndex].correctAnswers, selectedAnswerIndex) >= 0;
        // Faster answers score more: with 18 seconds left a correct answer earns 90, and with the
        // full 30 it earns 150.
        float score = isCorrect ? remainingTime * 5 : 0;

        Debug.Log("Result: " + isCorrect + " Score: " + score);
        totalScore += score;

        // Publishes the running total rather than this question's score, so the Score property
        // holds the sum so far.
        Hashtable scoreProps = new Hashtable { { "Score", totalScore } };
        PhotonNetwork.LocalPlayer.SetCustomProperties(scoreProps);

        selectedAnswers.Add(selectedAnswerIndex);

        if (currentQuestionIndex < questions.Count - 1)
        {
            currentQuestionIndex++;
            DisplayQuestion(currentQuestionIndex);
            // Published after the new question is shown; this property carries position only and
            // plays no part in scoring.
            UpdatePlayerQuestionIndex(currentQuestionIndex);
        }
        else
        {
            FinishQuiz();
        }
    }
    private void DisplayPlayerAvatars()
    {
        // Clears avatars from any earlier run, then creates one per player in PlayerList order,
        // which OnPlayerPropertiesUpdate relies on to find a player's avatar.
        foreach (Transform child in playerAvatarContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
        {
            GameObject avatarObj = Instantiate(playerAvatarPrefab, playerAvatarContainer);

            // Each avatar gets a fresh random sprite, chosen independently of the one picked in
            // LobbyManager.
            avatarObj.GetComponent<UnityEngine.UI.Image>().sprite = GetPlayerThumbnail();
        }
    }
    private Sprite GetPlayerThumbnail()
    {
        string gender = Random.Range(0, 2) == 0 ? "Boy" : "Girl";
        int index = Random.Range(1, 7);
        return Resources.Load<Sprite>($"{gender} {index}");
    }
    private void UpdatePlayerQuestionIndex(int questionIndex)
    {
        Hashtable questionProps = new Hashtable { { "currentQuestionIndex", questionIndex } };
        PhotonNetwork.LocalPlayer.SetCustomProperties(questionProps);
    }
    private void FinishQuiz()
    {
        // Stopping the countdown keeps HandleTimeout from firing after the quiz has ended.
        if (questionTimerCoroutine != null)
        {
            StopCoroutine(questionTimerCoroutine);
            questionTimerCoroutine = null;
        }

        // Other clients learn of completion through this property, which reaches them in
        // OnPlayerPropertiesUpdate.
        Hashtable questionProps = new Hashtable { { "IsMCQFinished", true } };
        PhotonNetwork.LocalPlayer.SetCustomProperties(questionProps);

        ShowWaitingPanel();
    }
    public override void OnPlayerPropertiesUpdate(Photon.Realtime.Player targetPlayer, Hashtable changedProps)
    {
        base.OnPlayerPropertiesUpdate(targetPlayer, changedProps);

        // The cast assumes the value is a bool; other changed keys such as Score or
        // currentQuestionIndex are ignored here.
        if (changedProps.ContainsKey("IsMCQFinished") && (bool)changedProps["IsMCQFinished"] == true)
        {
            // The avatar is found by the player's position in PlayerList, matching the order in
            // which DisplayPlayerAvatars instantiated them.
            playerAvatarContainer.GetChild(System.Array.IndexOf(PhotonNetwork.PlayerList, targetPlayer)).GetComponent<PlayerAvatarScript>().SetCompleted(true);
            UpdateWaitingPanelText();
            CheckAllPlayersFinished();
        }
    }
    public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
    {
        base.OnPlayerLeftRoom(otherPlayer);

        // Once the results countdown has begun, departures neither change the waiting text nor
        // restart it; before that, the leaving player may have been the last one holding things
        // up.
        if (resultsDelayCoroutine == null)
        {
            UpdateWaitingPanelText();
            CheckAllPlayersFinished();
        }
    }
    private void CheckAllPlayersFinished()
    {
        // A player without the IsMCQFinished key counts as not finished, so any player who has not
        // reached the end blocks the results.
        foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
        {
            if (player.CustomProperties.TryGetValue("IsMCQFinished", out var isFinished))
            {
                if (!(bool)isFinished)
                {
                    Debug.Log("Player not finished: " + !(bool)isFinished);
                    return;
                }
            }
            else
            {
                Debug.Log("Player not finished");
                return;
            }
        }

        Debug.Log("Ever hit?");
        StartResultsDelay();
    }

    private void ShowWaitingPanel()
    {
        panelManager.ActivateWaitingPanel();
        UpdateWaitingPanelText();
    }
    private void UpdateWaitingPanelText()
    {
        int finishedPlayers = 0;

        foreach (Photon.Realtime.Player player in PhotonNetwork.PlayerList)
        {
            if (player.CustomProperties.TryGetValue("IsMCQFinished", out var isFinished) && (bool)isFinished == true)
            {
                finishedPlayers++;
                Debug.Log("Finished Quiz");
            }
        }

        // For example, two finished players in a room of three shows "2/3 players finished".
        progressText.text = $"{finishedPlayers}/{PhotonNetwork.PlayerList.Length} players finished";
    }
    private IEnumerator ShowResultsAfterDelay()
    {
        Debug.Log("Do we get the delay?");
        // Shows 3, 2 and 1 a second apart, so results appear about three seconds after the check
        // passes.
        for (int countdown = 3; countdown > 0; countdown--)
        {
            progressText.text = $"Starting in {countdown}...";
            yield return new WaitForSeconds(1);
        }

        CalculateAndDisplayResults();
    }
    private void StartResultsDelay()
    {
        // Restarting instead of stacking means a second passing check resets the countdown rather
        // than showing results twice.
        if (resultsDelayCoroutine != null)
        {
            StopCoroutine(resultsDelayCoroutine);
        }
        resultsDelayCoroutine = StartCoroutine(ShowResultsAfterDelay());
    }
    private void CalculateAndDisplayResults()
    {
        // Encodes each question for ResultsManager: a correct answer at index k becomes k+1, a
        // wrong one -(k+1), and a question with no recorded entry -1. A timeout stored as -1 is
        // never in correctAnswers and so becomes -(0), which is 0.
        int[] resultArray = new int[questions.Count];
        for (int i = 0; i < questions.Count; i++)
        {
            if (i < selectedAnswers.Count)
            {
                int selectedIndex = selectedAnswers[i];
                bool isCorrect = System.Array.IndexOf(questions[i].correctAnswers, selectedIndex) >= 0;

                resultArray[i] = isCorrect ? (selectedIndex + 1) : -(selectedIndex + 1);
            }
            else
            {
                resultArray[i] = -1;
            }
        }

        // Keyed by nickname, so two players with the same nickname leave only the later score;
        // players who never set Score are left out.
        Dictionary<string, float> scores = new Dictionary<string, float>();
        foreach (var player in PhotonNetwork.PlayerList)
        {
            if (player.CustomProperties.TryGetValue("Score", out var score))
            {
                scores[player.NickName] = (float)score;
            }
        }

        // Group scores are drawn before the local results, which also save to file and PlayFab,
        // and the results panel is shown last.
        resultsManager.DisplayGroupResults(scores);

        resultsManager.DisplayResults(resultArray, studentID, mcqName, totalScore);
        panelManager.ActivateResultsPanel();

        Debug.Log("Quiz Finished");
    }

    private void OnAnswerSelected(int index)
    {
        selectedAnswerIndex = index;
    }

    private void StartQuestionTimer()
    {
        if (questionTimerCoroutine != null)
        {
            StopCoroutine(questionTimerCoroutine);
        }

        questionTimerCoroutine = StartCoroutine(QuestionTimerCountdown(questionTimeLimit));
    }

    private IEnumerator QuestionTimerCountdown(float time)
    {
        remainingTime = time;
        // remainingTime stays constant during each one-second wait, so the text and the score step
        // through whole seconds from 30 down to 1, and the loop ends at 0.
        while (remainingTime > 0)
        {
            timerText.text = "Time: " + remainingTime.ToString("0");
            yield return new WaitForSeconds(1);
            remainingTime -= 1;
        }

        HandleTimeout();
    }

    private void HandleTimeout()
    {
        // Records -1 so that selectedAnswers keeps one entry per question; Score is not
        // republished on a timeout.
        selectedAnswers.Add(-1);

        if (currentQuestionIndex < questions.Count - 1)
        {
            currentQuestionIndex++;
            DisplayQuestion(currentQuestionIndex);
            StartQuestionTimer();
        }
        else
        {
            FinishQuiz();
        }
    }
    [System.Serializable]
    private class QuestionList
    {
        /// <summary>
        /// Field names in QuestionList and Question must match the JSON keys; answers holds the
        /// toggle labels and correctAnswers holds zero-based indices into answers.
        /// </summary>
        public Question[] questions;
    }

    [System.Serializable]
    private class Question
    {
        public string questionText;
        public string[] answers;
        public int[] correctAnswers;
    }
}
