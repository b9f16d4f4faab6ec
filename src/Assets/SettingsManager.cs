/*
 * Handles the UI around the simulation. On Start it fades a black overlay out over startGameTime,
 * then sets playing and enables the Tab key. Tab slides the settings panel and toggles playing.
 * Volume and grid size go to the persistent AudioManager. RestartGame fades to black and reloads
 * the scene, so new rows and columns take effect when the simulation starts again.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

public class SettingsManager : MonoBehaviour
{
    public ComputeShaderTest game;
    public GameObject blackRectangle;
    public GameObject settingsPanel;
    public float startGameTime;
    #region Sliders
    public Slider moveSpeedSlider;
    public Slider turnSpeedSlider;
    public Slider diffuseRateSlider;
    public Slider gDissolveSlider;
    public Slider bDissolveSlider;
    public Slider volumeSlider;
    #endregion Sliders

    bool initialized;

    void Start()
    {
        InitTheGame();
        // The slider starts at the current volume of the persistent AudioSource.
        volumeSlider.value = AudioManager.THIS.GetComponent<AudioSource>().volume;
    }

    public void QuitTheGame()
    {
        Application.Quit();
    }
    public void ResetValues()
    {
        moveSpeedSlider.value = 40;
        turnSpeedSlider.value = 30;
        diffuseRateSlider.value = 10;
        gDissolveSlider.value = 0.5f;
        bDissolveSlider.value = 0.04f;
    }

    private void Update()
    {
        // Tab is ignored until the fade-in has finished.
        if (!initialized)
            return;

        if (Input.GetKeyDown(KeyCode.Tab))
        {
            SwitchSettings();
        }
    }

    public void ChangeVolume(float volume)
    {
        AudioManager.THIS.GetComponent<AudioSource>().volume = volume;
    }

    public void SetRows(int value)
    {
        AudioManager.THIS.rows = value;
    }

    public void SetColumns(int value)
    {
        AudioManager.THIS.columns = value;
    }

    public void RestartGame()
    {
        Image im = blackRectangle.GetComponent<Image>();
        blackRectangle.SetActive(true);
        im.DOColor(Color.black, 1f).SetEase(Ease.InOutSine).OnComplete(() => 
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        });


    }

    private void SwitchSettings()
    {
        if (game.playing)
        {
            // Pausing slides the panel to x = 190 and resuming slides it to -190, then playing is
            // flipped.
            settingsPanel.GetComponent<RectTransform>().DOMoveX(190, 1f).SetEase(Ease.OutSine);
        }
        else
        {
            settingsPanel.GetComponent<RectTransform>().DOMoveX(-190, 1f).SetEase(Ease.OutSine);
        }
        game.playing = !game.playing;
    }

    private void InitTheGame()
    {
        game.playing = false;
        // A duration of 0 places the panel off screen at once.
        settingsPanel.GetComponent<RectTransform>().DOMoveX(-190, 0);
        Image im = blackRectangle.GetComponent<Image>();
        im.color = Color.black;
        blackRectangle.SetActive(true);
        im.DOColor(new Color(0, 0, 0, 0), startGameTime).SetEase(Ease.InOutSine).OnComplete(()=>
        {
            blackRectangle.SetActive(false);
            game.playing = true;
            initialized = true;
        });
    }
}
