using System.IO;
using System.Linq;
using PowerPlantCalc.Example;
using Xunit;
using static PowerPlantCalc.Tests.HostProcess;

namespace PowerPlantCalc.Tests;

// One test a job, through the example host as the player drives it.
public class JobTests
{
    /// <summary>
    /// Open is the key press that toggles the window, already followed by the script separator.
    /// Closed is what show prints while the window is hidden, which lets a test tell a hidden
    /// window from any rendered one.
    /// </summary>
    const string Open = "press LeftAlt+X;", Closed = "window closed";

    /// <summary>
    /// Builds the tail of a rendered window: the five results as label and value lines in fixed
    /// order, so a test can match them with Contains or EndsWith.
    /// </summary>
    static string Results(string use, string power, string plants, string fuel, string total) =>
        $"Use per plant (full load)\n{use}\nPower per plant\n{power}\nPlants needed\n{plants}\nTotal fuel\n{fuel}\nTotal power\n{total}";

    [Fact]
    public void AltXTogglesTheWindowOnlyInARunningUnpausedGameWithoutTextFocus()
    {
        // Eight shows. The first press opens the window and the second closes it. Presses made
        // while a text field has focus, with the UI off, or while paused do nothing. After resume
        // a press opens the window again, but pausing with the window open makes show read closed.
        // After menu the press opens nothing.
        var shows = Run(Open + "show;" + Open + "show;" +
            "inputing on;" + Open + "show;inputing off;" +
            "ui off;" + Open + "show;ui on;" +
            "pause;" + Open + "show;resume;" +
            Open + "show;pause;show;resume;" +
            "menu;" + Open + "show");
        Assert.Equal(new[] { true, false, false, false, false, true, false, false }, shows.Select(s => s != Closed));
    }

    [Fact]
    public void TheConfigFileSetsTheLanguageAndTheKey()
    {
        // The configured key names K before LeftControl, yet the press LeftControl+K matches it.
        // The # line is skipped, and LeftAlt+X no longer opens the window.
        var shows = Run(Open + "show;press LeftControl+K;show", cfg: "[General]\n# settings\nLanguage = Chinese\nOpenWindow = K + LeftControl\n");
        Assert.Equal(Closed, shows[0]);
        Assert.StartsWith("发电设施计算器\n[ ] 仅本星球聚焦\n[ ] 仅本星球可生产\n燃料发电设施", shows[1]);
    }

    [Fact]
    public void TheCardsListTheFuelBurningPlantsWithTheirFuels()
    {
        var shows = Run(Open + "show;click Mini Fusion Power Plant;show;click Artificial Star;show");
        Assert.Contains("(Thermal Power Plant)\nThermal Power Plant\n(Mini Fusion Power Plant)\nMini Fusion Power Plant\n(Artificial Star)\nArtificial Star\n", shows[0]);
        Assert.DoesNotContain("Ray Receiver", shows[0]);
        Assert.Contains("fuel: Coal\n(Coal)\n(Crude oil)\n(Refined oil)\n(Hydrogen)\n(Energetic graphite)\n*Fuel → Power", shows[0]);
        Assert.Contains("\n(Hydrogen fuel rod)\n(Deuteron fuel rod)\n*Fuel → Power", shows[1]);
        Assert.Contains("\n(Antimatter fuel rod)\n*Fuel → Power", shows[2]);
    }

    [Fact]
    public void AChosenPlantAndFuelShowInTheTitleAndResults()
    {
        // 150,000 J a tick is 9 MW, which burns 9 MJ / 600 MJ = 0.015 rods a second, or 0.9 a
        // minute. At 60 a minute that needs 66.67 plants, shown as 67, and yields 60 × 600 MJ / 60
        // s = 600 MW.
        var show = Run(Open + "click Mini Fusion Power Plant;click Deuteron fuel rod;show").Single();
        Assert.Contains("Mini Fusion Power Plant — fuel: Deuteron fuel rod\n", show);
        Assert.EndsWith(Results("0.9 / min", "9 MW", "67", "60 / min", "600 MW"), show);
    }

    [Fact]
    public void FuelToPowerGivesThePlantsForTheFuel()
    {
        // The default amount is 60 a minute. At 48 a minute per plant that is 1.25 plants, shown
        // as 2, and 2.7 MW. Typing 120 gives 2.5 plants, shown as 3, and 5.4 MW.
        var shows = Run(Open + "show;type 120;show");
        Assert.Contains("Amount\n60\n/ min\n" + Results("48 / min", "2.16 MW", "2", "60 / min", "2.7 MW"), shows[0]);
        Assert.EndsWith(Results("48 / min", "2.16 MW", "3", "120 / min", "5.4 MW"), shows[1]);
    }

    [Fact]
    public void PowerToFuelGivesTheFuelForThePowerInTheChosenUnit()
    {
        // Power mode starts at 1 GW. After choosing MW and typing 10, the fuel is 10 / 2.16 × 48 =
        // 222.22 a minute and the plants are 4.63, shown as 5. Switching back keeps the amount of
        // 60.
        var shows = Run(Open + "click Power → Fuel;show;click MW;type 10;show;click Fuel → Power;show");
        Assert.Contains("*Power → Fuel\n", shows[0]);
        Assert.Contains("Power\n1\nW\nkW\nMW\n*GW\nTW\nPW\n", shows[0]);
        Assert.Contains("Power\n10\nW\nkW\n*MW\nGW\nTW\nPW\n" + Results("48 / min", "2.16 MW", "5", "222.22 / min", "10 MW"), shows[1]);
        Assert.Contains("Amount\n60\n/ min\n", shows[2]);
    }

    [Fact]
    public void AProliferatorRaisesThePower()
    {
        // Mk.III lifts the power per plant by 1.25, from 2.16 to 2.7 MW, at the same 48 a minute.
        // The total is 2.7 MW × 1.25 = 3.375, shown as 3.38 MW.
        var show = Run(Open + "click Proliferator Mk.III;show").Single();
        Assert.EndsWith(Results("48 / min", "2.7 MW", "2", "60 / min", "3.38 MW"), show);
    }

    [Fact]
    public void TextThatIsNoNumberIsPutBackAndAnEmptyFieldIsZero()
    {
        // After 1.2.3 the field shows 60 again and every result is a dash. An empty field gives 0
        // plants and 0 W. 30 a minute is 0.625 plants, shown as 1, and 1.35 MW.
        var shows = Run(Open + "type 1.2.3;show;type;show;type 30;show");
        Assert.Contains("Amount\n60\n/ min\n" + Results("—", "—", "—", "—", "—"), shows[0]);
        Assert.Contains("Amount\n/ min\n" + Results("48 / min", "2.16 MW", "0", "0 / min", "0 W"), shows[1]);
        Assert.EndsWith(Results("48 / min", "2.16 MW", "1", "30 / min", "1.35 MW"), shows[2]);
    }

    [Fact]
    public void OnlyMakeableKeepsWhatThePlanetCanMake()
    {
        // With no planet only a message is shown. Planet 101 can make Hydrogen fuel rods but not
        // Deuteron rods, because it has no 1121. On 102 the chosen Mini Fusion falls back to
        // Thermal burning Hydrogen. 103 has nothing to burn.
        var shows = Run(Open + "click Only makeable on this planet;show;planet 101;show;click Mini Fusion Power Plant;show;planet 102;show;planet 103;show");
        Assert.EndsWith("[x] Only makeable on this planet\nFuel-burning power plants\nFilters need you to be on a planet.", shows[0]);
        Assert.Contains("(Artificial Star)", shows[1]);
        Assert.Contains("fuel: Coal\n(Coal)\n(Crude oil)\n(Refined oil)\n(Hydrogen)\n(Energetic graphite)\n*Fuel", shows[1]);
        Assert.Contains("fuel: Hydrogen fuel rod\n(Hydrogen fuel rod)\n*Fuel", shows[2]);
        Assert.Contains("Fuel-burning power plants\n(Thermal Power Plant)\nThermal Power Plant\nThermal Power Plant — fuel: Hydrogen\n(Hydrogen)\n*Fuel", shows[3]);
        Assert.EndsWith("Fuel-burning power plants\nNo fuel can be made on this planet.", shows[4]);
    }

    [Fact]
    public void OnlyFocusKeepsThePlantsThatThePlanetFocusBoosts()
    {
        // Focus 6524 on 101 scales Thermal by 1.2: 57.6 a minute, 2.592 MW and 60 / 57.6 = 1.04
        // plants, shown as 2, while the total stays 2.7 MW. Once the filter is on, the fuel
        // becomes Hydrogen under the oxygen rule tested below. Planet 103 has no focus, and
        // without genesis a not-found message shows instead.
        var shows = Run("planet 101;focus 101 6524;" + Open + "show;click Only this planet's focus;show;planet 103;show;click Only makeable on this planet;show", genesis: true);
        Assert.Contains("Thermal Power Plant — fuel: Coal   (planet focus +20% included)\n", shows[0]);
        Assert.EndsWith(Results("57.6 / min", "2.59 MW", "2", "60 / min", "2.7 MW"), shows[0]);
        Assert.Contains("Fuel-burning power plants\n(Thermal Power Plant)\nThermal Power Plant\nThermal Power Plant — fuel: Hydrogen   (planet", shows[1]);
        Assert.EndsWith("\nThis planet's focus boosts no power plant.", shows[2]);
        Assert.EndsWith("\nThis planet's focus boosts no power plant, or its fuel can't be made here.", shows[3]);
        var without = Run("planet 101;" + Open + "click Only this planet's focus;show").Single();
        Assert.EndsWith("\nPlanet focus comes from GenesisBook; GenesisBook was not found.", without);
    }

    [Fact]
    public void AFilterFollowsThePlanetAndItsFocus()
    {
        // The focus set after the window is open shows up in the list only after frames have run.
        // Back on 101, which has no focus in this run, no plant is boosted.
        var shows = Run("planet 104;" + Open + "click Only this planet's focus;show;focus 104 6529;frames 30;show;planet 101;show", genesis: true);
        Assert.EndsWith("\nThis planet's focus boosts no power plant.", shows[0]);
        Assert.Contains("Fuel-burning power plants\n(Mini Fusion Power Plant)\nMini Fusion Power Plant\nMini Fusion", shows[1]);
        Assert.EndsWith("\nThis planet's focus boosts no power plant.", shows[2]);
    }

    [Fact]
    public void WithoutOxygenThermalPlantsBurnOnlyTheOxygenFreeFuels()
    {
        // Planet 101 has no 7019 gas, so Thermal keeps only Hydrogen and Energetic graphite.
        // Planet 104 has 7019 but no oil, so only Coal and Energetic graphite remain makeable.
        var shows = Run("planet 101;" + Open + "click Only makeable on this planet;show;planet 104;show", genesis: true);
        Assert.Contains("fuel: Hydrogen\n(Hydrogen)\n(Energetic graphite)\n*Fuel", shows[0]);
        Assert.Contains("fuel: Coal\n(Coal)\n(Energetic graphite)\n*Fuel", shows[1]);
    }

    [Fact]
    public void TheCloseButtonClosesTheWindowAndQuittingTakesItAway()
    {
        // Runs the host directly on a reader and writer; each show's text is separated from the
        // next by a blank line. After quit, no object named Power Plant Calculator is left beside
        // the generator window.
        var output = new StringWriter();
        Host.Run(new StringReader("press LeftAlt+X\nclick close\nshow\npress LeftAlt+X\nshow\nquit\n"), output, false);
        var shows = output.ToString().Split("\n\n");
        Assert.Equal(Closed, shows[0]);
        Assert.StartsWith("Power Plant Calculator\n", shows[1]);
        Assert.Null(UIRoot.instance.uiGame.generatorWindow.transform.parent.Find("Power Plant Calculator"));
    }
}
