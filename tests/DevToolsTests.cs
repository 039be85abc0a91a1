/*
 * Runs two developer scenes and checks them through their screen dumps and the components they
 * create: the animation tester, whose roster switches and whose buttons set animator parameters,
 * and the effect browser, which wraps through a collection of effects and builds a projectile
 * preview.
 */
using Host;
using Xunit;

public class DevToolsTests : Fresh
{
    [Fact]
    public void AnimationTestingListsTheChosenRosterAndFiresTheAnimatorParameters()
    {
        Runner.Start(scene: "AnimationTesting");
        Assert.Contains("Name: \"Marlowe\"", Send("click Marlowe", "show"));
        // Death is clicked twice, so IsDead toggles back off, while the single WalkToggle leaves
        // IsWalking on.
        string shown = Send("click SC", "click CharacterButton(Clone)", "click Attack", "click Death", "click Death", "click WalkToggle", "show");

        // Switching the roster with SC replaces Greycoat with Thornling in the list.
        Assert.Contains("Label: \"Thornling\"", shown);
        Assert.DoesNotContain("Label: \"Greycoat\"", shown);
        Assert.Contains("Name: \"Thornling\"", shown);
        Assert.Contains("ThornlingVisual(Clone): [animator Attack, IsDead off, IsWalking on]", shown);
    }

    [Fact]
    public void EffectBrowserWrapsThroughTheCollectionAndPreviewsTheProjectileSplash()
    {
        Runner.Start(scene: "EffectBrowser");
        // Previous from the first effect wraps to the last, 3 of 3.
        string shown = Send("click Previous", "show");
        Assert.Contains("CollectionTitle: \"Fire (3/3)\"", shown);
        Assert.Contains("EffectTitle: \"Ember\"", shown);
        Assert.DoesNotContain("SelectSplash", shown);
        Assert.DoesNotContain("Speed:", shown);

        // Next from 3 of 3 wraps back to 1.
        Assert.Contains("CollectionTitle: \"Fire (1/3)\"", Send("click Next", "show"));

        // Splash and speed controls appear only after SetProjectile.
        shown = Send("click SetProjectile", "click SelectSplash", "click Next", "set Speed 20", "wait 0.3", "show");
        Assert.Contains("CollectionTitle: \"Fire (2/3)\"", shown);
        Assert.Contains("SelectSplash: \"Splash\" [button]", shown);
        Assert.Contains("SpeedValue: \"20\"", shown);
        var preview = Find("EffectPreview(Clone)").GetComponent<SpecialEffectVisualSequence>();
        // The preview uses the chosen effect as its visual, the splash as its hit effect, and the
        // speed that was set.
        Assert.Equal("Spark", preview.VisualPrefab.name);
        Assert.Equal("Flame", preview.VisualEffectOnProjectileHit.name);
        Assert.Equal(20f, preview.TravelSpeed);
    }
}
