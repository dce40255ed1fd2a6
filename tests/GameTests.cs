// One test for each way to play the two games, through the player's scenes, then the rules that play rests on.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using EduUtils.GameUtil;
using EduUtils.Visual;
using Games;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test class opens one game with console output captured, so assertions can read the log
/// lines and sound cues the game writes.
/// </summary>
public abstract class PlayerTest : IDisposable
{
    readonly TextWriter _console = Console.Out;
    readonly StringWriter _out = new StringWriter();
    protected readonly MonoBehaviour Game;

    protected PlayerTest(string game)
    {
        // Output is redirected before the game opens, so the first request, which the dress tests
        // read at once, is already captured.
        Console.SetOut(_out);
        Input.SetMouse(new Vector3(0, -9, 0), false);
        Game = Player.Open(game);
        Loop.Run(Player.Settle);
    }

    protected string Output => _out.ToString();
    /// <summary>
    /// Regex.Escape makes the brackets in texts like "[sound] good" match literally, and matches
    /// are counted without overlap.
    /// </summary>
    protected int Count(string text) => Regex.Matches(Output, Regex.Escape(text)).Count;
    /// <summary>
    /// Names must match exactly, so an item and its outline clone, whose name has "(Clone)" added,
    /// are found separately.
    /// </summary>
    protected static SpriteRenderer[] Visible(string name) => Object.FindObjectsOfType<SpriteRenderer>().Where(r => r.name == name).ToArray();
    protected static string[] Clickable() => Object.FindObjectsOfType<Collider2D>().Select(c => c.name).ToArray();

    protected void Press(string name, float seconds)
    {
        Assert.True(Player.Point(name, true));
        Loop.Run(seconds);
    }

    /// <summary>
    /// Console.Out is shared by the whole process, which is why the assembly turns off parallel
    /// test runs: another test's output would otherwise mix into Output.
    /// </summary>
    public void Dispose() => Console.SetOut(_console);
}

public class DressGameTests : PlayerTest
{
    static readonly string[] Items = { "greenhat", "redhat", "purplescarf", "bluescarf", "blueglove", "yellowglove",
        "brownboots", "redboots", "purplejacket", "greenjacket", "greypants", "yellowpants" };

    public DressGameTests() : base("dress") { }

    /// <summary>
    /// This is the most recent "Asking for" line, and Last throws if the game has not asked for
    /// anything yet.
    /// </summary>
    string Asked => Regex.Matches(Output, @"Asking for (\w+)").Last().Groups[1].Value;
    /// <summary>
    /// This is the sound line directly before the latest request, with either line ending, so a
    /// replay of it can be counted by name.
    /// </summary>
    string Voice => Regex.Matches(Output, @"\[sound\] (.+)\r?\nAsking for").Last().Groups[1].Value;

    [Fact]
    public void RightPicksDressBubuFromBothHoldersToTheEnd()
    {
        var asked = new string[6];
        for (int i = 0; i < 6; i++)
        {
            asked[i] = Asked;
            // The first three requests come from the first six items and the rest from the last
            // six: for i = 4, i / 3 is 1, so the index must be 6 to 11.
            Assert.Equal(i / 3, Array.IndexOf(Items, asked[i]) / 6);
            Player.Command("click " + asked[i]);
        }
        Assert.Equal(6, asked.Distinct().Count());
        Assert.Equal(6, Regex.Matches(Output, @"\[sound\] .+\r?\nAsking for").Count);
        Assert.Equal(6, Count("[sound] good"));
        Assert.All(asked, a => Assert.Single(Visible(a)));
        Assert.Contains("END GAME GOOD!", Output);
        Assert.True(Game == null);
    }

    [Fact]
    public void WrongPickHidesTheItemUntilTheNextItemIsAsked()
    {
        // The wrong pick comes from the first six items, the same holder as the first request.
        string asked = Asked, wrong = Items.Take(6).First(i => i != asked);
        Press(wrong, 0.1f);
        Assert.Single(Object.FindObjectsOfType<ParticleSystemCleaner>());
        Loop.Run(Player.Settle);
        Assert.Equal(1, Count("[sound] bad"));
        Assert.DoesNotContain(wrong, Clickable());
        Player.Command("click " + asked);
        Assert.NotEqual(asked, Asked);
        Assert.Contains(wrong, Clickable());
    }

    [Fact]
    public void ReplayRepeatsTheVoiceButNotWhileTheRightPickFlies()
    {
        string voice = Voice;
        Player.Command("click replay");
        // The two plays are the one before the first request and the replay.
        Assert.Equal(2, Count("[sound] " + voice));
        Press(Asked, 0.1f);
        // A replay pressed while the right pick is still moving adds no third play.
        Press("replay", 0.1f);
        Assert.Equal(2, Count("[sound] " + voice));
    }

    [Fact]
    public void HoverShowsTheDarkOutlineAndLeavingHidesIt()
    {
        Player.Command("hover greenhat");
        Assert.Equal(Color.black, Visible("greenhat(Clone)").Single().color);
        Player.Command("hover replay");
        Assert.Empty(Visible("greenhat(Clone)"));
    }

    [Fact]
    public void DressPart_AskPastTheThirdItemEndsItsClicks()
    {
        string asked = Asked;
        var part = Object.FindObjectsOfType<DressPart>().Single();
        // Index 3 is past the last of the three items, so Ask gives false and null, and after that
        // the next click earns no good sound.
        Assert.False(part.Ask(out string none, 3));
        Assert.Null(none);
        Player.Command("click " + asked);
        Assert.Equal(0, Count("[sound] good"));
    }

    [Fact]
    public void DressPart_SelectsOneItemOfEachPairEitherSide()
    {
        // The private selection is read by reflection, so renaming the field makes GetValue fail
        // on null.
        var field = typeof(DressPart).GetField("_selectedClothesIndexes", BindingFlags.Instance | BindingFlags.NonPublic);
        var part = Object.FindObjectsOfType<DressPart>().Single();
        var selections = Enumerable.Range(0, 30).Select(_ => (int[])field.GetValue(Object.Instantiate(part))).ToArray();
        // Dividing by two maps an item index to its pair, so {1, 2, 5} gives {0, 1, 2}: one item
        // per pair, in pair order.
        Assert.All(selections, s => Assert.Equal(new[] { 0, 1, 2 }, s.Select(i => i / 2)));
        // Across thirty copies, both items of every pair turn up, which the test takes as both
        // sides being chosen.
        Assert.Equal(6, selections.SelectMany(s => s).Distinct().Count());
    }
}

public class HatsGameTests : PlayerTest
{
    static readonly string[] Variants = { "red", "green", "blue", "yellow" };

    public HatsGameTests() : base("hats") { }

    /// <summary>
    /// Hats shown without a collider are the worn ones, not the ones offered for picking.
    /// </summary>
    static string[] Worn() => Variants.SelectMany(Visible).Where(r => r.GetComponent<Collider2D>() == null).Select(r => r.name).ToArray();

    [Fact]
    public void EachRoundTheMissingVariantIsPickedUntilEveryVariantWasTarget()
    {
        var targets = Enumerable.Range(0, 4).Select(_ =>
        {
            var worn = Worn();
            // Each round shows two worn hats of one variant and three distinct variants to pick,
            // one of them the match.
            Assert.Equal(2, worn.Length);
            Assert.Single(worn.Distinct());
            Assert.Equal(3, Clickable().Distinct().Count());
            Assert.Contains(worn[0], Clickable());
            Press(worn[0], 0.6f);
            // After 0.6 s the picked hat is worn too, which makes three hats of the target
            // variant.
            Assert.Equal(Enumerable.Repeat(worn[0], 3), Worn());
            Loop.Run(Player.Settle);
            return worn[0];
        }).ToArray();
        // Four rounds with four distinct targets means every variant was the target once.
        Assert.Equal(4, targets.Distinct().Count());
        Assert.Equal(4, Count("GOOD!"));
        Assert.Equal(4, Count("[sound] good"));
        Assert.Contains("END GAME !", Output);
        Assert.True(Game == null);
    }

    [Fact]
    public void WrongPickTurnsTheHatGrayAndTakesNoMoreClicks()
    {
        string target = Worn()[0], wrong = Clickable().First(h => h != target);
        Press(wrong, 0.1f);
        Assert.Single(Object.FindObjectsOfType<ParticleSystemCleaner>());
        // The wrong hat's pickable renderer is told apart from a worn hat of that name by its
        // collider, and equal color channels mean it turned gray.
        var color = Visible(wrong).Single(r => r.GetComponent<Collider2D>() != null).color;
        Assert.True(color.r == color.g && color.g == color.b);
        Player.Command("hover " + target);
        Assert.Empty(Visible(wrong + "(Clone)"));
        // A second click on the gray hat logs no second BAD! and no second bad sound.
        Player.Command("click " + wrong);
        Assert.Equal(1, Count("BAD!"));
        Assert.Equal(1, Count("[sound] bad"));
        Player.Command("click " + target);
        Assert.Equal(1, Count("GOOD!"));
    }

    [Fact]
    public void HoverShowsTheDarkOutlineAndLeavingHidesIt()
    {
        string[] hats = Clickable();
        Player.Command("hover " + hats[0]);
        Assert.Equal(Color.black, Visible(hats[0] + "(Clone)").Single().color);
        Player.Command("hover " + hats[1]);
        Assert.Empty(Visible(hats[0] + "(Clone)"));
    }
}

public class RuleTests
{
    [Fact]
    public void Randomizer_DrawsEachNumberNotBlockedOnceAndResets()
    {
        var randomizer = new Randomizer(new[] { 3, 5, 7 });
        randomizer.randomRule.addBlock(5);
        // With 5 blocked, two draws give 3 and 7 in some order, and the last number drawn is the
        // last block, so drawing a number blocks it.
        int first = randomizer.getRandom(), second = randomizer.getRandom();
        Assert.Equal(new[] { 3, 7 }, new[] { first, second }.OrderBy(n => n));
        Assert.Equal(second, randomizer.randomRule.getLastBlock());
        Assert.False(randomizer.randomRule.hasNumbersLeft());
        randomizer.randomRule.Reset();
        Assert.True(randomizer.randomRule.hasNumbersLeft());
        // A randomizer built from an array of three objects draws the indexes 0, 1 and 2.
        var items = new Randomizer(new GameObject[3]);
        Assert.Equal(new[] { 0, 1, 2 }, Enumerable.Range(0, 3).Select(_ => items.getRandom()).OrderBy(n => n));
    }

    [Fact]
    public void ParticleSystemCleaner_RaisesOnceAndRemovesTheEffect()
    {
        var effect = new GameObject("effect");
        effect.SetActive(false);
        effect.AddComponent<ParticleSystem>().duration = 0.1f;
        var cleaner = effect.AddComponent<ParticleSystemCleaner>();
        effect.SetActive(true);
        int raised = 0;
        cleaner.ParticleSystemDone += e => raised++;
        // One second is well past the 0.1 s duration, and by then the event has fired once and the
        // effect object is destroyed.
        Loop.Run(1);
        Assert.Equal(1, raised);
        Assert.True(effect == null);
    }
}
