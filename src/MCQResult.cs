/*
 * Holds one student's outcome for a named test: per-question result strings keyed by question
 * label, and the number answered correctly, all set once through the constructor.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;

[System.Serializable]
public class MCQResult
{
    public string studentID;
    public string mcqName;
    public Dictionary<string, string> answers;
    public int totalCorrect;

    public MCQResult(string studentID, string mcqName, Dictionary<string, string> answers, int totalCorrect)
    {
        this.studentID = studentID;
        this.mcqName = mcqName;
        this.answers = answers;
        this.totalCorrect = totalCorrect;
    }
}
