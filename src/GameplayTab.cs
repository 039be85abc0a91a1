/*
 * Mirrors gameplay toggles and speed sliders to the shared options data. Refresh pushes stored
 * values into the controls, and each Update method writes one control back. The DLC box is shown
 * only when the session, reached through the sound controller, reports that DLC as active.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameplayTab : OptionsTab
{
    public Toggle CameraShake;
    public Toggle HumblewoodDLCContentActive;
    public Slider AnimationSpeed;
    public Slider DialogueSpeed;
    public Slider CameraZoomSpeed;
    public Slider CameraMoveSpeed;
    public Toggle MouseLockFullscreenOnly;
    public GameObject HumblewoodBox;

    /// <summary>
    /// Sets the DLC box and toggle once at start, so they are correct before the first Refresh.
    /// </summary>
    void Start()
    {
        HumblewoodBox.SetActive(SoundController.Instance.SessionController.DlcHumblewoodIsActive);

        HumblewoodDLCContentActive.isOn = Options.HumblewoodDLCContentActive;
    }

    public override void Refresh()
    {
        CameraShake.isOn = Options.ShakeCamera;
        HumblewoodDLCContentActive.isOn = Options.HumblewoodDLCContentActive;

        // Visibility is re-read on every refresh because it comes from the session, not from
        // Options.
        HumblewoodBox.SetActive(SoundController.Instance.SessionController.DlcHumblewoodIsActive);
        AnimationSpeed.value = Options.AnimationSpeed;
        DialogueSpeed.value = Options.DialogueSpeed;
        CameraZoomSpeed.value = Options.CameraZoomSpeed;
        CameraMoveSpeed.value = Options.CameraMoveSpeed;
    }

    public void UpdateCameraShake()
    {
        Options.ShakeCamera = CameraShake.isOn;
    }

    public void UpdateHumblewoodContent()
    {
        Options.HumblewoodDLCContentActive = HumblewoodDLCContentActive.isOn;
    }

    public void UpdateAnimationSpeed()
    {
        Options.AnimationSpeed = AnimationSpeed.value;
    }

    public void UpdateDialogueSpeed()
    {
        Options.DialogueSpeed = DialogueSpeed.value;
    }

    public void UpdateCamearZoomSpeed()
    {
        Options.CameraZoomSpeed = CameraZoomSpeed.value;
    }

    public void UpdateCamearMoveSpeed()
    {
        Options.CameraMoveSpeed = CameraMoveSpeed.value;
    }
}
