using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EngineOnlyScriptsTests : Fresh
{
    [Fact]
    public void DestroySelfTimerRemovesItsObjectOnlyAfterItsDelay()
    {
        GameObject popup = null;
        Engine.Build(() =>
        {
            popup = new GameObject("Popup");
            popup.AddComponent<DestroySelfTimer>().Timer = 1f;
        });

        Engine.Run(0.9f);
        Assert.True(popup);
        Engine.Run(0.2f);
        Assert.False(popup);
    }

    [Fact]
    public void AutoScrollerJumpsBackToTheTopEachTimeItIsEnabled()
    {
        GameObject credits = null;
        ScrollRect scroll = null;
        Engine.Build(() =>
        {
            credits = new GameObject("Credits");
            scroll = credits.AddComponent<ScrollRect>();
            var content = new GameObject("Content");
            content.transform.SetParent(credits.transform);
            scroll.content = (RectTransform)content.transform;
            Engine.Assign(credits.AddComponent<AutoScrollerComponent>(), "scrollRect", scroll);
        });
        Assert.Equal(1f, scroll.verticalNormalizedPosition);

        Engine.Run(3f);
        float scrolled = scroll.content.anchoredPosition.y;
        Assert.True(scrolled > 0);

        scroll.verticalNormalizedPosition = 0.25f;
        credits.SetActive(false);
        credits.SetActive(true);
        Assert.Equal(1f, scroll.verticalNormalizedPosition);
        Engine.Run(0.5f);
        Assert.Equal(scrolled, scroll.content.anchoredPosition.y);
    }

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
