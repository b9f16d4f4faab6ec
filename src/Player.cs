/*
 * Runs the game headless from text commands. Main builds the scene through Load, then reads one
 * command per line from standard input. Run turns each command into input state, a slider change
 * or a SettingsManager call, then steps the player loop, and Status prints a one-line summary
 * after each command. BuildScene wires a fresh game, audio and settings object whenever the Main
 * scene loads, and the static settings field is how Status and Run reach the current ones.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Player
{
    /// <summary>
    /// Replaced on every build of the Main scene, so it points at the SettingsManager of the
    /// current scene.
    /// </summary>
    public static SettingsManager settings;

    public static void Main()
    {
        bool quit = false;
        // Application.Quit raises quitting, and the flag is tested before the next ReadLine, so
        // commands after a quit are never read.
        Application.quitting += () => quit = true;
        Load();
        for (string line; !quit && (line = Console.ReadLine()) != null;)
        {
            Run(line);
            Console.WriteLine(Status());
        }
    }

    public static string Status()
    {
        var game = settings.game;
        int drawPixel = game.computeShader.FindKernel("DrawPixel");
        // Invariant formatting keeps '.' as the decimal mark; food counts every DrawPixel dispatch
        // recorded since this shader was built, as dispatches is not cleared here.
        return FormattableString.Invariant($"time {Time.time:0.00} playing {game.playing} panel {settings.settingsPanel.GetComponent<RectTransform>().position.x:0.#} black {settings.blackRectangle.GetComponent<Image>().color.a:0.##} move {game.moveSpeed} turn {game.turnSpeed} diffuse {game.diffuseRate} decay {game.decaySpeed.y},{game.decaySpeed.z} volume {AudioManager.THIS.GetComponent<AudioSource>().volume} circles {game.circlesRows}x{game.circlesColumns} food {game.computeShader.dispatches.Count(d => d.kernel == drawPixel)}");
    }

    public static void Load()
    {
        // LoadScene only records the name; EndFrame then destroys doomed objects and runs
        // BuildScene, so the scene exists before the first command.
        SceneManager.scenes["Main"] = BuildScene;
        SceneManager.LoadScene("Main");
        GameObject.EndFrame();
    }

    static void BuildScene()
    {
        var audio = new GameObject().AddComponent<AudioSource>();
        audio.gameObject.AddComponent<AudioManager>();
        var game = new GameObject().AddComponent<ComputeShaderTest>();
        game.numberOfAgents = 10000;
        game.simulationSpeed = 1;
        game.moveSpeed = 40;
        game.turnSpeed = 30;
        game.diffuseRate = 10;
        game.decaySpeed = new Vector4(1, 0.5f, 0.04f, 0);
        game.computeShader = new ComputeShader(File.ReadAllText(AppContext.BaseDirectory + "src/Assets/ComputeShaderTest.compute"));
        settings = new GameObject().AddComponent<SettingsManager>();
        settings.game = game;
        settings.blackRectangle = new GameObject().AddComponent<Image>().gameObject;
        settings.settingsPanel = new GameObject().AddComponent<RectTransform>().gameObject;
        settings.startGameTime = 2;
        settings.moveSpeedSlider = NewSlider(game.moveSpeed, game.SetMoveSpeed);
        settings.turnSpeedSlider = NewSlider(game.turnSpeed, game.SetTurnSpeed);
        settings.diffuseRateSlider = NewSlider(game.diffuseRate, game.SetDiffuseRate);
        settings.gDissolveSlider = NewSlider(game.decaySpeed.y, game.SetGDecaySpeed);
        settings.bDissolveSlider = NewSlider(game.decaySpeed.z, game.SetBDecaySpeed);
        settings.volumeSlider = NewSlider(audio.volume, settings.ChangeVolume);
    }

    static Slider NewSlider(float value, Action<float> onValueChanged)
    {
        var slider = new GameObject().AddComponent<Slider>();
        // The value is set before the handler is attached, so building the sliders calls none of
        // the setters.
        slider.value = value;
        slider.onValueChanged += onValueChanged;
        return slider;
    }

    public static void Run(string command)
    {
        var words = command.Split();
        // Every word after the first must parse as an invariant-culture float, or the command
        // throws FormatException, even for commands that use no numbers.
        var numbers = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
        int frames = 1;
        // Reassigned on every command, so the mouse counts as held only during the frame of a
        // mouse command.
        Input.mouseHeld = words[0] == "mouse";
        if (words[0] == "tab")
        {
            // Frame clears keyDown after one frame, so tab is a single press.
            Input.keyDown = KeyCode.Tab;
        }
        else if (Input.mouseHeld)
        {
            Input.mousePosition = new Vector3 { x = numbers[0], y = numbers[1] };
        }
        else if (words[0] == "wait")
        {
            // Seconds become frames of fixedDeltaTime: wait 0.98 gives 0.98 / 0.02 = 49, and
            // rounding keeps float error from dropping a frame as truncation could.
            frames = (int)MathF.Round(numbers[0] / Time.fixedDeltaTime);
        }
        else if (typeof(SettingsManager).GetField(words[0])?.GetValue(settings) is Slider slider)
        {
            slider.value = numbers[0];
        }
        else
        {
            var method = typeof(SettingsManager).GetMethod(words[0]);
            // Each number is converted to its parameter's type, so SetRows 3 can reach an int
            // parameter; too few numbers throw, extra ones are ignored, and a word naming no
            // public method leaves method null.
            method.Invoke(settings, method.GetParameters().Select((p, i) => Convert.ChangeType(numbers[i], p.ParameterType)).ToArray());
        }
        // Commands other than wait step exactly one frame.
        for (int i = 0; i < frames; i++)
        {
            GameObject.Frame();
        }
    }
}
