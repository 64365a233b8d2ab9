/*
 * Tints an avatar image with CompletedColor or DefaultColor depending on whether its player has
 * completed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerAvatarScript : MonoBehaviour
{
    public Image AvatarImage;

    public Color DefaultColor = Color.white;
    public Color CompletedColor = Color.green;

    public void SetCompleted(bool isCompleted)
    {
        AvatarImage.color = isCompleted ? CompletedColor : DefaultColor;
    }
}
