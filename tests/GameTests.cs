/*
 * Drives the game through Player.Run commands and checks the Player.Status text, the values bound
 * on the stub compute shader and its recorded dispatches. The constructor dooms every GameObject
 * and reloads, so each test gets fresh objects, while the static Time.time keeps running across
 * tests. Waits are given in seconds and every other command is one 0.02 s frame, which sets the
 * timings below.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
    ComputeShader shader => Player.settings.game.computeShader;

    public GameTests()
    {
        // Destroy only dooms objects, including ones kept by DontDestroyOnLoad; Load's EndFrame
        // removes them before building the new scene.
        GameObject.all.ForEach(UnityEngine.Object.Destroy);
        Player.Load();
    }

    object Bound(string kernel, string name) => shader.values[(shader.FindKernel(kernel), name)];

    string Run(params string[] commands)
    {
        Array.ForEach(commands, Player.Run);
        return Player.Status();
    }

    [Fact]
    public void EachFixedUpdateRunsTheKernels()
    {
        Run("wait 0.02");
        Player.settings.game.simulationSpeed = 2;
        shader.dispatches.Clear();
        Run("wait 0.02");
        var step = new[] { (0, 625, 1, 1), (1, 240, 135, 1) };
        Assert.Equal(step.Concat(step), shader.dispatches);
        var source = File.ReadAllText(AppContext.BaseDirectory + "src/Assets/ComputeShaderTest.compute");
        // Every name bound on the shader must appear in its source after a space and before a ';',
        // as in a declaration.
        Assert.All(shader.values.Keys, k => Assert.Contains(" " + k.Item2 + ";", source));
        Assert.Same(Player.settings.game.renderTexture, Bound("Diffuse", "DiffuseMap"));
    }

    [Fact]
    public void TheGameFadesInThenTheMouseDrawsFoodAndTabPausesIt()
    {
        // After 49 + 2 frames the fade is half done and the game is not yet playing.
        Assert.Contains("playing False panel -190 black 0.5 ", Run("wait 0.98", "tab", "mouse 9 9"));
        Assert.Contains("playing False panel 190 black 0 ", Run("wait 1.1", "mouse 100 200", "mouse 100 200", "tab", "mouse 300 400", "wait 1"));
        // The press at 300 400 came after tab paused the game, so the food position keeps the
        // earlier press.
        Assert.Equal(new[] { 100, 200 }, shader.values[(-1, "newFoodPos")]);
        Assert.Contains("playing True panel -190 ", Run("tab", "wait 1"));
        // Dispatches are never cleared in this test, so the count totals every DrawPixel dispatch
        // since the scene loaded.
        Assert.EndsWith("food 2", Run("mouse 100 200", "mouse 5 5"));
    }

    [Fact]
    public void TheSlidersTuneTheGameAndTheVolume()
    {
        Assert.Contains("move 7 turn 7 diffuse 7 decay 7,7 ", Run("moveSpeedSlider 7", "turnSpeedSlider 7", "diffuseRateSlider 7", "gDissolveSlider 7", "bDissolveSlider 7"));
        // ResetValues restores what BuildScene set: 40, 30, 10, 0.5 and 0.04.
        Assert.Contains("move 40 turn 30 diffuse 10 decay 0.5,0.04 volume 0.3 ", Run("ResetValues", "volumeSlider 0.3"));
    }

    [Fact]
    public void RestartReloadsTheSceneAndStartsTheAgentsInTheNewGridOfCircles()
    {
        var old = Player.settings;
        var audioManager = AudioManager.THIS;
        // At 0.48 s after RestartGame the screen is half faded and the old scene is still live, so
        // its Agents buffer can still be captured.
        Assert.Contains("black 0.5 ", Run("wait 2.1", "SetRows 3", "SetColumns 7", "volumeSlider 0.4", "RestartGame", "wait 0.48"));
        var oldAgents = (ComputeBuffer)Bound("CSMain", "Agents");
        Assert.Contains("volume 0.4 circles 3x7", Run("wait 0.54"));
        Assert.Equal((false, true, 0.4f), ((bool)old, oldAgents.disposed, Player.settings.volumeSlider.value));
        // Only the original AudioManager survives the reload.
        Assert.Equal(new[] { audioManager }, GameObject.all.Select(o => o.GetComponent<AudioManager>()).Where(m => m));
        var circles = (Circle[])((ComputeBuffer)Bound("CSMain", "Circles")).data;
        var agents = (Agent[])((ComputeBuffer)Bound("CSMain", "Agents")).data;
        for (int i = 0; i < 21; i++)
        {
            // Circle i sits in column i % 7 and row i / 7, at multiples of 240 and 270, within -2
            // to +1.
            Assert.InRange(circles[i].center.x - (1 + i % 7) * 240, -2, 1);
            Assert.InRange(circles[i].center.y - (1 + i / 7) * 270, -2, 1);
        }
        for (int a = 0; a < 10000; a++)
        {
            // 476 agents per circle cover 476 * 21 = 9996 agents; the last four are checked
            // against their own circleCenter, and each agent must lie within 0.8 of its circle's
            // radius.
            var home = a < 476 * 21 ? circles[a / 476] : new Circle { center = agents[a].circleCenter };
            var offset = agents[a].position + (Vector2)home.center * -1;
            Assert.True(agents[a].circleCenter == home.center && MathF.Sqrt(offset.x * offset.x + offset.y * offset.y) <= 0.8f * home.radius + 0.01f);
        }
    }

    [Fact]
    public void QuitTheGameEndsIt()
    {
        Console.SetIn(new StringReader("QuitTheGame\nSetRows 9\n"));
        Player.Main();
        // Main stops after QuitTheGame, so SetRows 9 never runs and rows stays 5.
        Assert.Equal(5, AudioManager.THIS.rows);
    }
}
