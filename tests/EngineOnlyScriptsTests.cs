/*
 * Builds a RectTransform panel at (10, 20) with a UIShake, runs one frame, then starts a shake and
 * runs engine time. The panel should leave its place during the shake and be back at exactly (10,
 * 20) half a second later.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EngineOnlyScriptsTests : Fresh
{
    [Fact]
    public void UIShakePutsTheElementBackWhereItSat()
    {
        GameObject panel = null;
        UIShake shake = null;
        Engine.Build(() =>
        {
            panel = new GameObject("Panel");
            ((RectTransform)panel.transform).anchoredPosition = new Vector2(10, 20);
            shake = panel.AddComponent<UIShake>();
        });
        Engine.Frame();

        shake.ShakeScreen(2f, 0.5f);
        Engine.Run(0.1f);
        Assert.NotEqual(new Vector2(10, 20), ((RectTransform)panel.transform).anchoredPosition);
        Engine.Run(0.5f);
        Assert.Equal(new Vector2(10, 20), ((RectTransform)panel.transform).anchoredPosition);
    }
}
