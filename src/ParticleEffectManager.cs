/*
 * Lets the master client pick one of four particle prefabs at random and spawn it on every client
 * in the room through an RPC.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class ParticleEffectManager : MonoBehaviourPunCallbacks
{
    [SerializeField] private Button triggerEffectButton;

    private void Start()
    {
        if (triggerEffectButton != null)
        {
            triggerEffectButton.onClick.AddListener(TriggerRandomParticleEffect);
        }
    }

    public void TriggerRandomParticleEffect()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // Integer Random.Range excludes 4, so the index is 0 to 3, matching the four names in
            // SpawnParticleEffect.
            int randomEffectIndex = Random.Range(0, 4);
            photonView.RPC("SpawnParticleEffect", RpcTarget.All, randomEffectIndex);
        }
    }
    [PunRPC]
    private void SpawnParticleEffect(int index)
    {
        string[] effectNames = { "Effect1", "Effect2", "Effect3", "Effect4" };
        GameObject effectPrefab = Resources.Load<GameObject>(effectNames[index]);

        if (effectPrefab != null)
        {
            GameObject effect = Instantiate(effectPrefab, Vector3.zero, Quaternion.identity);
            // Each spawned effect is removed after five seconds.
            Destroy(effect, 5f);
        }
        else
        {
            Debug.LogError("Failed to load particle effect prefab!");
        }
    }
}
