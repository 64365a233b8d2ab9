/*
 * Keeps exactly one of six UI panels visible, starting with the login panel, and gives other
 * managers one-line methods to switch to each.
 */
using UnityEngine;

public class PanelManager : MonoBehaviour
{
    [SerializeField] private GameObject loginPanel;
    [SerializeField] private GameObject lobbyPanel;
    [SerializeField] private GameObject roomPanel;
    [SerializeField] private GameObject mcqPanel;
    [SerializeField] private GameObject waitingPanel;
    [SerializeField] private GameObject resultsPanel;

    private void Start()
    {
        ActivatePanel(loginPanel);
    }

    /// <summary>
    /// Hiding all six before showing the requested one means any sequence of calls leaves a single
    /// panel active, provided the argument is one of these panels; a null argument throws after
    /// everything is hidden.
    /// </summary>
    public void ActivatePanel(GameObject panelToActivate)
    {
        loginPanel.SetActive(false);
        lobbyPanel.SetActive(false);
        roomPanel.SetActive(false);
        mcqPanel.SetActive(false);
        waitingPanel.SetActive(false);
        resultsPanel.SetActive(false);

        panelToActivate.SetActive(true);
    }

    public void ActivateLoginPanel() => ActivatePanel(loginPanel);
    public void ActivateLobbyPanel() => ActivatePanel(lobbyPanel);
    public void ActivateRoomPanel() => ActivatePanel(roomPanel);
    public void ActivateMCQPanel() => ActivatePanel(mcqPanel);
    public void ActivateWaitingPanel() => ActivatePanel(waitingPanel);
    public void ActivateResultsPanel() => ActivatePanel(resultsPanel);
}
