/*
 * Turns the encoded per-question array from MCQManager into a coloured on-screen list, a local
 * text file and a PlayFab user data upload. It also renders the room's scores as a ranked list.
 * ReloadMCQ clears this player's Photon properties, leaves the room and lobby, and reloads the
 * active scene to start over.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using Photon.Pun;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.SceneManagement;
using Photon.Realtime;

public class ResultsManager : MonoBehaviour
{
    [SerializeField] private TMP_Text resultsText;
    [SerializeField] private TMP_Text groupResultsText;

    /// <summary>
    /// Positive entries are correct and zero or negative ones wrong; the shown answer number is the
    /// absolute value, so -3 reads "Answer 3 - Wrong" and 0 reads "Answer 0 - Wrong".
    /// </summary>
    public void DisplayResults(int[] selectedAnswers, string studentID, string mcqName, float score)
    {
        Dictionary<string, string> answersDict = new Dictionary<string, string>();
        int totalCorrect = 0;

        string resultDisplay = "";

        for (int i = 0; i < selectedAnswers.Length; i++)
        {
            bool isCorrect = selectedAnswers[i] > 0;
            int answerIndex = Mathf.Abs(selectedAnswers[i]);  // Convert to positive for display

            string answerColor = isCorrect ? "<color=green>" : "<color=red>";
            string resultText = isCorrect ? "Right" : "Wrong";

            // TextMeshPro rich text color tags colour each line green or red.
            resultDisplay += $"Q{i + 1}: {answerColor}Answer {answerIndex} - {resultText}</color>\n";

            // Keys Q1, Q2 and so on are unique per index, so Add never meets a duplicate here, and
            // none collide with the fixed keys added in SaveResultsToPlayFab.
            answersDict.Add($"Q{i + 1}", resultText);

            if (isCorrect) { totalCorrect++; }

        }

        resultsText.text = resultDisplay;

        SaveResultsToFile(studentID, mcqName, selectedAnswers, totalCorrect);
        SaveResultsToPlayFab(studentID, mcqName, answersDict, totalCorrect);
    }
    private void SaveResultsToFile(string studentID, string mcqName, int[] selectedAnswers, int totalCorrect)
    {
        // Results go under the platform's persistent data folder, which is created on the first
        // save.
        string folderPath = System.IO.Path.Combine(Application.persistentDataPath, "Results");
        if (!System.IO.Directory.Exists(folderPath))
        {
            System.IO.Directory.CreateDirectory(folderPath);
        }

        // The file name combines the student ID with a timestamp to the second, so separate runs
        // get separate files.
        string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        string filename = "Results_" + studentID + "_" + timestamp + ".txt";
        string filePath = System.IO.Path.Combine(folderPath, filename);

        // The using block flushes and closes the file even if a write throws.
        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(filePath))
        {
            writer.WriteLine("Student ID: " + studentID);
            writer.WriteLine("MCQ Name: " + mcqName);
            writer.WriteLine($"Total Correct: {totalCorrect}");
            writer.WriteLine("");

            for (int i = 0; i < selectedAnswers.Length; i++)
            {
                string result = selectedAnswers[i] > 0 ? "Right" : "Wrong";
                writer.WriteLine($"Q{i + 1}: {result}");
            }
        }

        Debug.Log("Results saved locally at: " + filePath);
    }
    public void DisplayGroupResults(Dictionary<string, float> scores)
    {
        // Highest score first; each line lists the nickname and the raw float score.
        var sortedScores = scores.OrderByDescending(score => score.Value).ToList();

        string groupResults = "Group Results:\n";

        foreach (var score in sortedScores)
        {
            groupResults += $"{score.Key}: {score.Value}\n";
        }
        groupResultsText.text = groupResults;
    }

    private void SaveResultsToPlayFab(string studentID, string mcqName, Dictionary<string, string> answers, int totalCorrect)
    {
        Dictionary<string, string> resultData = new Dictionary<string, string>
        {
            { "StudentID", studentID },
            { "TotalCorrect", totalCorrect.ToString() },
            { "MCQName", mcqName }
        };

        foreach (var answer in answers)
        {
            resultData.Add(answer.Key, answer.Value);
        }

        // Writes to the user data of whichever account is logged into PlayFab on this client, so
        // it depends on PlayfabManager's earlier login having succeeded; keys with the same names
        // are overwritten by a later test.
        PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest
        {
            Data = resultData
        },
        OnDataSend,
        OnError);
    }

    private void OnDataSend(UpdateUserDataResult result)
    {
        Debug.Log("Successfully sent data to PlayFab");
    }

    private void OnError(PlayFabError error)
    {
        Debug.LogError("Error while sending data to PlayFab: " + error.ErrorMessage);
    }
    public void ReloadMCQ()
    {
        // Clears the local property cache and sends an empty set before leaving; reloading the
        // active scene then recreates its objects with fresh field values.
        PhotonNetwork.LocalPlayer.CustomProperties.Clear();
        PhotonNetwork.LocalPlayer.SetCustomProperties(new ExitGames.Client.Photon.Hashtable());

        PhotonNetwork.LeaveRoom();
        PhotonNetwork.LeaveLobby();

        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }
}
