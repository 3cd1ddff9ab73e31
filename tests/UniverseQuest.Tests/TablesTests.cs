/*
 * Drives the missions and rockets tables on the shipped data through mouse and key events and
 * checks previews, detail pages, the image carousel and column sorting. Each test starts the game
 * and opens a table from the main menu with OpenTable. Go then moves between pages and waits out
 * the transition before the next element is read. Cells are found by the name pattern
 * table_key_I{row}, where row is the item's index in the table's JSON. Because sorting changes
 * where rows appear, Column orders the cells by vertical position to read what the table shows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ProgramHarness;

/// <summary>
/// The missions, rockets, tables and carousel on the shipped data, then the rules
/// they rest on: credit formatting, language fallback, preview sizing and sorting order.
/// </summary>
public class TablesTests
{
    /// <summary>Starts the game and goes from the main menu to a table page.</summary>
    static GuiTable OpenTable(string menuButton, string table)
    {
        // Two frames let the main menu finish building before its button is clicked.
        Start();
        Frames(2);
        return Go(menuButton, table);
    }

    /// <summary>Clicks a button or row and waits out the page switch (0.4 s, input locked 0.48 s).</summary>
    static GuiTable Go(string button, string table = null)
    {
        Click(El<BaseElement>(button));
        // 0.6 s outlasts both the 0.4 s switch and the 0.48 s input lock, so the next click is not
        // dropped.
        Seconds(0.6f);
        // Without a table name only the page switch is wanted, and null is returned.
        return table == null ? null : El<GuiTable>(table);
    }

    /// <summary>
    /// Cell("MissionsTable", "mission", 3) gives MissionsTable_mission_I3.
    /// </summary>
    static string Cell(string table, string key, int row) { return table + "_" + key + "_I" + row; }

    static string Text(string name) { return El<GuiText>(name).Text; }

    /// <summary>
    /// A page counts as shown only when it is visible and its fade-in has finished at alpha exactly
    /// 1.
    /// </summary>
    static bool Shown(string page) { return El<Page>(page).Visible && El<Page>(page).Alpha == 1; }

    /// <summary>A column's texts from top to bottom as the table shows them.</summary>
    static string[] Column(string table, string key)
    {
        // Trimming the trailing 0 from the row-0 name leaves the prefix MissionsTable_mission_I,
        // which matches the cells of every row. Sorting by PosY gives on-screen order rather than
        // data order.
        return Core.Get.Processes.SelectMany(p => p.Elements).OfType<GuiText>().Where(t => t.Name.StartsWith(Cell(table, key, 0).TrimEnd('0')))
            .OrderBy(t => t.PosY).Select(t => t.Text).ToArray();
    }

    [Fact]
    public void MissionRowFillsThePreviewLeavingClearsItAndAClickOpensItsDetailPage()
    {
        GuiTable table = OpenTable("BtnMissions", "MissionsTable");
        // Hovering row 3 fills the preview with its header, its English detail and its bracketed
        // image credit.
        MoveTo(El<GuiText>(Cell("MissionsTable", "mission", 3)));
        Assert.Equal("Mission: Apollo 11", Text("MissionPreviewHeader"));
        Assert.Equal(table.Json.StringForKey(3, "detailEN"), Text("MissionPreviewDetail"));
        Assert.Equal("[public domain, NASA]", Text("MissionPreviewImageCredit"));

        // A point off the rows clears all three preview texts to empty strings.
        MoveTo(new Vector2F(300, 400));
        Assert.Equal(new[] { "", "", "" }, new[] { Text("MissionPreviewHeader"), Text("MissionPreviewDetail"), Text("MissionPreviewImageCredit") });

        Click(El<GuiText>(Cell("MissionsTable", "mission", 3)));
        Frames();
        GuiText crew = El<GuiText>("MissionDetailInfoSheet_crew_data");
        // One frame after the click the info sheet is still fading in; 1.5 s later it must be
        // fully opaque and drawn in the sheet's text colour.
        Assert.True(crew.Alpha < 1);
        Seconds(1.5f);
        Assert.True(Shown("PageMissionDetail"));
        Assert.Equal("Mission: Apollo 11", Text("MissionDetailHeader"));
        Assert.Equal(table.Json.StringForKey(3, "detailEN"), Text("MissionDetailText"));
        Assert.Equal("Apollo 11 lifts off, 16 July 1969", Text("MissionDetailCarouselDesc1"));
        Assert.Equal("[public domain, NASA]", Text("MissionDetailCarouselDesc2"));
        Assert.Equal(new[] { "Crew:", "Armstrong, Collins, Aldrin" }, new[] { Text("MissionDetailInfoSheet_crew_header"), crew.Text });
        Assert.Equal(1, crew.Alpha);
        Assert.Equal(El<GuiInfoSheet>("MissionDetailInfoSheet").TextColor, crew.Color);
        Assert.Equal("Recap: Launched by a Saturn V on 16 July 1969, back on Earth on 24 July 1969.", Text("MissionDetailRecap"));

        Go("MissionDetailBack");
        Assert.True(Shown("PageMissionsTable"));
        Assert.False(El<Page>("PageMissionDetail").Visible);
        // Sputnik 1 has an empty brief: no recap.
        Go(Cell("MissionsTable", "mission", 0));
        Assert.Equal("Mission: Sputnik 1", Text("MissionDetailHeader"));
        // The recap is an empty string, not a prefix alone.
        Assert.Equal("", Text("MissionDetailRecap"));

        // Rows scrolled by key under a still cursor: a click opens the row now under it, header too.
        Go("MissionDetailBack");
        // The cursor stays on the screen spot of row 2 while End scrolls the list. The click must
        // open whichever row now lies under that spot, and the test expects row 3's mission there.
        Vector2F at = El<GuiText>(Cell("MissionsTable", "mission", 2)).Bound.Center;
        MoveTo(at);
        KeyDown(Keys.End);
        Frames();
        KeyUp(Keys.End);
        // One second lets the scroll settle before the click.
        Seconds(1f);
        Click(at);
        Seconds(1.5f);
        Assert.Equal("Mission: Apollo 11", Text("MissionDetailHeader"));
        Assert.Equal("Apollo 11 lifts off, 16 July 1969", Text("MissionDetailCarouselDesc1"));
        Assert.False(LoggedError, Log.ToString());
    }

    [Fact]
    public void RocketRowOpensItsDetailPageWithTwoSheetsAndTheLaunchesNoteOnlyWithLaunches()
    {
        OpenTable("BtnRockets", "RocketsTable");
        MoveTo(El<GuiText>(Cell("RocketsTable", "rocket", 2)));
        Assert.Equal("Rocket: Saturn V", Text("RocketPreviewHeader"));
        Go(Cell("RocketsTable", "rocket", 2));
        Assert.True(Shown("PageRocketDetail"));
        Assert.Equal("Rocket: Saturn V", Text("RocketDetailHeader"));
        Assert.StartsWith("American super heavy-lift rocket", Text("RocketDetailText"));
        Assert.Equal("Saturn V on its launch pad", Text("RocketDetailCarouselDesc1"));
        // The launches value sits on the first sheet and the height on the second.
        Assert.Equal("13", Text("RocketDetailInfoSheet1_launches_data"));
        Assert.Equal(new[] { "Height:", "110.6 m" }, new[] { Text("RocketDetailInfoSheet2_height_header"), Text("RocketDetailInfoSheet2_height_data") });
        Assert.True(El<GuiText>("RocketDetailLaunchesNote").Visible);

        Go("RocketDetailBack");
        // The Space Launch System had not flown yet: no launches, no note, no launches row.
        Go(Cell("RocketsTable", "rocket", 3));
        Assert.Equal("Rocket: Space Launch System", Text("RocketDetailHeader"));
        Assert.False(El<GuiText>("RocketDetailLaunchesNote").Visible);
        // For a rocket without launches the launches row is never created, so the lookup yields
        // null.
        Assert.Null(El<GuiText>("RocketDetailInfoSheet1_launches_data"));

        Go("RocketDetailBack");
        // Two backs lead from the detail page to the table, then from the table to the main menu.
        Go("RocketsBack");
        Assert.True(Shown("PageMainMenu"));
        Assert.False(LoggedError, Log.ToString());
    }

    [Fact]
    public void HeaderClickSortsASecondReversesTheArrowFollowsAndTheLongTableScrolls()
    {
        GuiTable table = OpenTable("BtnMissions", "MissionsTable");
        // A table with click columns alone still answers clicks.
        GuiText clicked = null, first = El<GuiText>(Cell("MissionsTable", "mission", 0));
        // Removing the hover columns shows that click handling works without them; the callback
        // records which cell was clicked.
        table.SetupHoverColumns(null, null);
        table.SetupClickColumns((t, item) => clicked = item, new[] { "mission" });
        Click(first);
        Assert.Same(first, clicked);
        GuiButton header = El<GuiButton>("MissionsTable_mission");
        GuiFilledRect arrow = El<GuiFilledRect>("MissionsTableSortingArrow");
        // This is a text sort on the mission column, so characters are compared in order and
        // Apollo 8 lands after Apollo 13.
        string[] byName = { "Apollo 11", "Apollo 13", "Apollo 8", "Hubble Space Telescope", "Mars Pathfinder", "Sputnik 1", "Vostok 1", "Voyager 1" };

        Click(header);
        Assert.Equal(byName, Column("MissionsTable", "mission"));
        // The sorting arrow moves onto the clicked header. FlipV is false for the first, ascending
        // click and true after the second, descending one.
        Assert.True(header.Bound.ContainsPoint(arrow.Bound.Center));
        Assert.False(arrow.FlipV);
        Click(header);
        Assert.Equal(byName.Reverse(), Column("MissionsTable", "mission"));
        Assert.True(arrow.FlipV);

        // The bottom row starts faded out below the area; a drag upwards brings it in.
        GuiText last = El<GuiText>(Cell("MissionsTable", "mission", 3));
        Assert.Equal(0, last.FinalAlpha);
        // The drag runs from y 200 up to y 100 in steps of 10, one frame per step, so the scroll
        // area follows the pointer upwards.
        Press(new Vector2F(300, 200));
        for (int y = 190; y >= 100; y -= 10) MoveTo(new Vector2F(300, y));
        Release(new Vector2F(300, 100));
        Seconds(0.5f);
        // After 0.5 s of settling, the offset must be negative and the formerly hidden row partly
        // visible.
        Assert.True(El<GuiScrollArea>("MissionsTableScrollArea").ScrollOffsetY < 0);
        Assert.True(last.FinalAlpha > 0);
        Assert.False(LoggedError, Log.ToString());
    }

    [Fact]
    public void CarouselArrowsMoveBetweenImagesAndAnImageOpensFullScreenAndCloses()
    {
        OpenTable("BtnMissions", "MissionsTable");
        Go(Cell("MissionsTable", "mission", 3));
        GuiFilledRect bkg = El<GuiFilledRect>("MissionDetailCarouselFSBkg");
        // The centre of the first slot is kept as a point, because the image in that slot changes
        // as the carousel moves.
        Vector2F main = El<GuiFilledRect>("MissionDetailCarouselImg1").Bound.Center;

        // Clicking the second slot brings it to the front, so its description moves into Desc1.
        Click(El<GuiFilledRect>("MissionDetailCarouselImg2"));
        Seconds(0.5f);
        Assert.Equal("The lunar module Eagle", Text("MissionDetailCarouselDesc1"));
        // Clicking the front image opens full screen, whose backdrop fades in to alpha 0.85.
        Click(main);
        Seconds(0.5f);
        Assert.Equal(0.85f, bkg.Alpha, 3);
        // The right arrow moves one image on and the left arrow one image back, with the
        // descriptions following.
        Click(El<GuiFilledRect>("MissionDetailCarouselFSRightArrow"));
        Seconds(0.5f);
        Assert.Equal("Armstrong, Collins and Aldrin", Text("MissionDetailCarouselDesc1"));
        Assert.Equal("[Credit: NASA]", Text("MissionDetailCarouselDesc2"));
        Click(El<GuiFilledRect>("MissionDetailCarouselFSLeftArrow"));
        Seconds(0.5f);
        Assert.Equal("The lunar module Eagle", Text("MissionDetailCarouselDesc1"));

        // Backspace closes full screen, and the backdrop fades out to 0.
        KeyDown(Keys.Back);
        Frames();
        KeyUp(Keys.Back);
        Seconds(0.5f);
        Assert.Equal(0, bkg.Alpha);

        // Left in full screen, the carousel opens plain on the next detail page and still opens.
        Click(main);
        Seconds(0.5f);
        Go("MissionDetailBack");
        Go(Cell("MissionsTable", "mission", 4));
        // Opening another detail page resets the backdrop to 0 even though full screen was left
        // open; a click on the main image must still reopen it.
        Assert.Equal(0, bkg.Alpha);
        Click(main);
        Seconds(0.5f);
        Assert.Equal(0.85f, bkg.Alpha, 3);

        // An image that did not load opens full screen too.
        El<GuiCarousel>("MissionDetailCarousel").Setup(new List<GuiCarousel.Item> { new GuiCarousel.Item("Images/none.jpg", "", "") });
        // The carousel now holds a single item with an empty description and credit.
        Click(El<GuiFilledRect>("MissionDetailCarouselImg1"));
        Seconds(0.5f);
        Assert.Equal(0.85f, bkg.Alpha, 3);
        Assert.False(LoggedError, Log.ToString());
    }

    [Fact]
    public void PreviewCreditGetsItsPrefixLicenseAndBracketsAndIsEmptyWithoutATextFile()
    {
        OpenTable("BtnRockets", "RocketsTable");
        // Falcon Heavy "SpaceX || CC0 1.0", N1 without a .txt, Saturn V "public domain, NASA", Space Shuttle "NASA".
        int[] rows = { 0, 1, 2, 4 };
        // Expected credit texts, index for index with rows. A "||" separator splits the text into
        // Credit and License parts, and a row without a text file gives an empty string.
        string[] credits = { "[Credit: SpaceX, License: CC0 1.0]", "", "[public domain, NASA]", "[Credit: NASA]" };
        for (int i = 0; i < rows.Length; i++)
        {
            MoveTo(El<GuiText>(Cell("RocketsTable", "rocket", rows[i])));
            Assert.Equal(credits[i], Text("RocketPreviewImageCredit"));
        }
    }

    [Fact]
    public void InFrenchARowWithoutFrenchDetailOrBriefShowsTheEnglishOnes()
    {
        Start();
        Frames(2);
        // Switches to French before opening the table; two frames cover the soft restart.
        Click(El<GuiButton>("BtnLangFR"));
        Frames(2);
        GuiTable table = Go("BtnMissions", "MissionsTable");
        MoveTo(El<GuiText>(Cell("MissionsTable", "mission", 1)));
        // Row 1 has a French detail, so the French text is shown.
        Assert.Equal(table.Json.StringForKey(1, "detailFR"), Text("MissionPreviewDetail"));

        // Apollo 8 has only detailEN and briefEN.
        Go(Cell("MissionsTable", "mission", 2));
        // The detail and the brief fall back to English, while the recap keeps its French prefix.
        Assert.Equal(table.Json.StringForKey(2, "detailEN"), Text("MissionDetailText"));
        Assert.Equal("Résumé: " + table.Json.StringForKey(2, "briefEN"), Text("MissionDetailRecap"));
    }

    [Fact]
    public void PreviewImageIs160WideAbove4To3Else120Tall()
    {
        OpenTable("BtnMissions", "MissionsTable");
        // Rows: Sputnik 1 (48x48), Apollo 8 (64x32).
        float[,] sizes = { { 0, 120, 120 }, { 2, 160, 80 } };
        for (int i = 0; i < sizes.GetLength(0); i++)
        {
            MoveTo(El<GuiText>(Cell("MissionsTable", "mission", (int)sizes[i, 0])));
            Vector2F size = El<GuiFilledRect>("MissionPreviewImage").Size;
            // Rounding to three places keeps float noise out of the comparison.
            Assert.Equal(new[] { sizes[i, 1], sizes[i, 2] }, new[] { size.x, size.y }.Select(v => (float)System.Math.Round(v, 3)));
        }
    }

    [Fact]
    public void SortingPutsNumbersInValueOrderEmptyFirstTiesInFileOrderAndTheJsonColumnRestoresIt()
    {
        OpenTable("BtnRockets", "RocketsTable");
        // Launches sort by numeric value, so 13 comes after 4 and the empty cell comes first.
        Click(El<GuiButton>("RocketsTable_launches"));
        Assert.Equal(new[] { "", "3", "4", "13", "135" }, Column("RocketsTable", "launches"));
        // The rocket column follows the order set by the launches sort.
        Assert.Equal(new[] { "Space Launch System", "Falcon Heavy", "N1", "Saturn V", "Space Shuttle" }, Column("RocketsTable", "rocket"));

        Go("RocketsBack");
        GuiTable table = Go("BtnMissions", "MissionsTable");
        // Rows with the same agency keep their file order, so the Apollo rows stay in the JSON's
        // year order.
        Click(El<GuiButton>("MissionsTable_agency"));
        Assert.Equal(new[] { "Apollo 8", "Apollo 11", "Apollo 13", "Voyager 1", "Mars Pathfinder", "Hubble Space Telescope", "Sputnik 1", "Vostok 1" },
            Column("MissionsTable", "mission"));
        // The table's JSON is in year order (JsonSortColIdx 1): a click on year gives the file's order.
        Click(El<GuiButton>("MissionsTable_year"));
        // Sorting by year, the JSON's own sort column, reproduces the file's row order with an
        // ascending arrow.
        Assert.Equal(Enumerable.Range(0, table.Json.Count).Select(i => table.Json.StringForKey(i, "mission")), Column("MissionsTable", "mission"));
        Assert.False(El<GuiFilledRect>("MissionsTableSortingArrow").FlipV);
    }
}
