/*
 * Drives the main menu: startup wiring, the version label, language switching and browsing of the
 * missions and rockets tables. Fields resolve named GUI elements once at construction, and the
 * constructor defers Startup to a zero-delay timeout that hooks hover and click callbacks on both
 * tables. Hovering a row fills that table's preview pane with a header, localized detail, a fitted
 * image and its credit. Clicking copies the preview into the detail page, builds an image carousel
 * with captions from side text files and switches pages, so it depends on a hover having run
 * first.
 */
using System;
using System.Collections.Generic;


class UniverseQuestEventHandler : EventHandler {
	internal static UniverseQuestEventHandler Get { get { return EventHandler.Get as UniverseQuestEventHandler; } }

	/// <summary>
	/// These lookups run as the handler is constructed, so the named elements must already be
	/// loaded by then.
	/// </summary>
	private readonly PageSwitcherAlpha	mPageSwitcher = Core.Get.GetElement<PageSwitcherAlpha>("PageSwitcherAlpha");

	private readonly GuiTable			mMissionsTable = Core.Get.GetElement<GuiTable>("MissionsTable");
	private readonly GuiTable			mRocketsTable = Core.Get.GetElement<GuiTable>("RocketsTable");

	private readonly TextureResource	mPreviewImageResource = Core.Get.GetResource<TextureResource>("PreviewImageResource");

	private readonly GuiText			mMissionPreviewHeader = Core.Get.GetElement<GuiText>("MissionPreviewHeader");
	private readonly GuiText			mMissionPreviewDetail = Core.Get.GetElement<GuiText>("MissionPreviewDetail");
	private readonly GuiFilledRect		mMissionPreviewImage = Core.Get.GetElement<GuiFilledRect>("MissionPreviewImage");
	private readonly GuiText			mMissionPreviewImageCredit = Core.Get.GetElement<GuiText>("MissionPreviewImageCredit");

	private readonly GuiText			mRocketPreviewHeader = Core.Get.GetElement<GuiText>("RocketPreviewHeader");
	private readonly GuiText			mRocketPreviewDetail = Core.Get.GetElement<GuiText>("RocketPreviewDetail");
	private readonly GuiFilledRect		mRocketPreviewImage = Core.Get.GetElement<GuiFilledRect>("RocketPreviewImage");
	private readonly GuiText			mRocketPreviewImageCredit = Core.Get.GetElement<GuiText>("RocketPreviewImageCredit");

	private readonly GuiText			mMissionDetailHeader = Core.Get.GetElement<GuiText>("MissionDetailHeader");
	private readonly GuiText			mMissionDetailText = Core.Get.GetElement<GuiText>("MissionDetailText");
	private readonly GuiInfoSheet		mMissionDetailInfoSheet = Core.Get.GetElement<GuiInfoSheet>("MissionDetailInfoSheet");
	private readonly GuiText			mMissionDetailRecap = Core.Get.GetElement<GuiText>("MissionDetailRecap");
	private readonly GuiCarousel		mMissionDetailCarousel = Core.Get.GetElement<GuiCarousel>("MissionDetailCarousel");

	private readonly GuiText			mRocketDetailHeader = Core.Get.GetElement<GuiText>("RocketDetailHeader");
	private readonly GuiText			mRocketDetailText = Core.Get.GetElement<GuiText>("RocketDetailText");
	private readonly GuiInfoSheet		mRocketDetailInfoSheet1 = Core.Get.GetElement<GuiInfoSheet>("RocketDetailInfoSheet1");
	private readonly GuiInfoSheet		mRocketDetailInfoSheet2 = Core.Get.GetElement<GuiInfoSheet>("RocketDetailInfoSheet2");
	private readonly GuiCarousel		mRocketDetailCarousel = Core.Get.GetElement<GuiCarousel>("RocketDetailCarousel");

	internal UniverseQuestEventHandler() {
		UniverseQuest.Get.ScheduleTimeOut(0, Startup);

		// Telemetry prefix is "QDev" in dev builds, otherwise the release tag.
		NetServices.Get.TMPrefix(DEV_VERSION ? "QDev" : TM_STRING);
	}

	private string VersionStr(bool updateAvailable) {
		// Dev builds turn the space before "[" into "D [", tagging the version number with a D;
		// the parenthesized status reads either update available or up to date.
		return Loc.L("lkVersion") + " " + VERSION_STRING.Replace(" [", DEV_VERSION ? "D [" : " [") + " (" + Loc.L(updateAvailable ? "lkUpdateAvailable" : "lkUpToDate") + ")";
	}

	private void Startup() {
		Event("Startup", UniverseQuest.Get);

		// In each table only the named column reacts to hover and click.
		mMissionsTable.SetupHoverColumns(TablesHoverCallback, new string[] { "mission" });
		mMissionsTable.SetupClickColumns(TablesClickCallback, new string[] { "mission" });

		mRocketsTable.SetupHoverColumns(TablesHoverCallback, new string[] { "rocket" });
		mRocketsTable.SetupClickColumns(TablesClickCallback, new string[] { "rocket" });

		// Empty previews mean the click handler ignores clicks until a row has been hovered.
		ResetPreviews();

		Core.Get.GetElement<GuiText>("VersionString").Text = VersionStr(false);

		// Moves the language highlight onto the button named BtnLang plus the upper-cased current
		// language code.
		Core.Get.GetElement<GuiRect>("LangSelector").Position = Core.Get.GetElement<GuiButton>("BtnLang" + Loc.Get.Lang.ToUpper()).Position;

		// Loads the localized notes, e.g. WhatsNewEN.txt when the language is "en".
		Core.Get.GetElement<GuiTextBox>("WhatsNewTextBox").InitFromTextFile("WhatsNew" + Loc.Get.Lang.ToUpper() + ".txt");

		// Send TM when first launched
		if (!Core.Get.GetGlobal<bool>("softRestart")) {
			// softRestart is set before a language-change restart, so that relaunch is not logged
			// as a new session.
			NetServices.Get.TMLog("Session");
		}

		if (!DEV_VERSION) {
			// Hide 3D elements until they're ready
			Core.Get.GetElement<GuiButton>("MM3DProtoButton").Visible = false;

			// Release builds only; the reply is picked up later in UniverseQuest.Loop, which calls
			// UpdateAvailable.
			UniverseQuest.Get.CheckForUpdate();
		}
	}

	internal void UpdateAvailable() {
		Core.Get.GetElement<GuiText>("VersionString").Text = VersionStr(true);

		GuiButton b = Core.Get.GetElement<GuiButton>("UpdateButton");
		// Alpha is zeroed before showing the button so it fades from 0 to 1 instead of appearing
		// at full opacity.
		b.Alpha = 0;
		b.Visible = true;
		GameUtils.Get.InterpF(b, "Alpha", 0, 1, 0, 1.5f);
	}

	private string FormatCreditText(string credit) {
		// Credits starting with "public" get no "Credit: " prefix, e.g. "public domain" becomes
		// "[public domain]", while "Author || CC BY" becomes "[Credit: Author, License: CC BY]".
		credit = (credit.StartsWith("public") ? "" : "Credit: ") + credit;
		credit = (credit.Contains("||")) ? credit.Replace(" || ", ", License: ") : credit;
		return "[" + credit + "]";
	}

	private void ResetPreviews() {
		// An empty file name is the signal TablesClickCallback reads as no row hovered.
		mPreviewImageResource.File = String.Empty;

		mMissionPreviewHeader.Text = mMissionPreviewDetail.Text = mMissionPreviewImageCredit.Text = String.Empty;
		mRocketPreviewHeader.Text = mRocketPreviewDetail.Text = mRocketPreviewImageCredit.Text = String.Empty;
	}

	private void TablesHoverCallback(GuiTable table, GuiText item) {
		// Captures table and item from the enclosing call and fills the given pane.
		void _SetupPreview(string headerPrefix, GuiText header, GuiText detail, GuiFilledRect image, GuiText credit) {
			header.Text = Loc.L(headerPrefix) + ": " + item.Text;

			string detailKey = "detail" + Loc.Get.Lang.ToUpper();
			// Falls back to the English detail when the row lacks one for the current language.
			detail.Text = table.Json.StringForKey(item.UserInt, table.Json.HasKey(item.UserInt, detailKey) ? detailKey : "detailEN");
			detail._Wrap = true;

			string img = "Images/" + table.Json.StringForKey(item.UserInt, "image");
			// One texture resource serves both tables and holds the last hovered row's image.
			mPreviewImageResource.File = img + ".jpg";

			float aspect = mPreviewImageResource.Texture.AspectRatio;
			// Fits the image in 160x120: wider than 4:3 fixes the width (aspect 2 gives 160x80),
			// otherwise the height (aspect 1 gives 120x120).
			image.Size = (aspect > 1.333333f) ? new Vector2F(160, 160 / aspect) : new Vector2F(120 * aspect, 120);

			// The credit is the first line of the image's sibling .txt; with no file the credit
			// stays empty.
			credit.Text = String.Empty; int handle = FileIO.Get.OpenFileR(img + ".txt");
			if (handle != -1) { credit.Text = FormatCreditText(FileIO.Get.ReadLine(handle)); FileIO.Get.CloseFile(handle); }

			// Width is at least twice the gap from the image's center to the canvas right edge;
			// longer text keeps its own width.
			credit.SizeX = Math.Max(credit.GetNonWrappedTextWidth(), 2 * (Core.CanvasW - image.Bound.Center.x));
		}

		// A null item clears both panes, not just this table's.
		if (item == null) { ResetPreviews(); return; }

		if (table == mMissionsTable) {
			_SetupPreview("lkMission", mMissionPreviewHeader, mMissionPreviewDetail, mMissionPreviewImage, mMissionPreviewImageCredit);
		} else if (table == mRocketsTable) {
			_SetupPreview("lkRocket", mRocketPreviewHeader, mRocketPreviewDetail, mRocketPreviewImage, mRocketPreviewImageCredit);
		}
	}

	private void TablesClickCallback(GuiTable table, GuiText item) {
		// With no hovered image there is no preview to copy, so the click is ignored.
		if (mPreviewImageResource.File.Length == 0) { return; }

		// Main image first, then the comma-separated extras; empty entries, e.g. from an empty
		// "images" value, are removed.
		List<string> imgList = new List<string> { table.Json.StringForKey(item.UserInt, "image") };
		imgList.AddRange(table.Json.StringForKey(item.UserInt, "images").Split(','));
		imgList.RemoveAll(s => s.Length == 0);

		List<GuiCarousel.Item> imgs = new List<GuiCarousel.Item>();

		// Reads imgs through its closure, so it must be called only after the loop below has
		// filled the list.
		void _SetupDetailPage(GuiText hdr, GuiText prHdr, GuiText txt, GuiText prTxt, GuiCarousel crs, GuiInfoSheet inf1, GuiInfoSheet inf2) {
			hdr.Text = prHdr.Text;
			txt.Text = prTxt.Text;
			txt._Wrap = true;

			crs.Setup(imgs);

			inf1.Setup(table.Json.DictionaryAtIndex(item.UserInt));
			// inf2 is null for missions, which use a single info sheet.
			inf2?.Setup(table.Json.DictionaryAtIndex(item.UserInt));
			inf1.AnimateIn(0.32f, 0.5f, 0.03f, RGBColor.Orange);
			inf2?.AnimateIn(0.48f, 0.5f, 0.03f, RGBColor.Orange);
		}

		foreach (string img in imgList) {
			string credit = String.Empty, caption = String.Empty;
			string langPrefix = Loc.Get.Lang.ToUpper() + ":";
			// The .txt holds the credit on its first line, then optional captions tagged by
			// language, e.g. "EN:Launch pad" gives the caption "Launch pad" in English.
			int handle = FileIO.Get.OpenFileR("Images/" + img + ".txt");
			if (handle != -1) {
				credit = FormatCreditText(FileIO.Get.ReadLine(handle));
				while ((caption = FileIO.Get.ReadLine(handle)) != null) { if (caption.StartsWith(langPrefix)) { caption = caption.Replace(langPrefix, ""); break; } };
				// Restores an empty string when no language line was found, since the read loop
				// leaves caption null.
				caption = caption ?? String.Empty;
				FileIO.Get.CloseFile(handle);
			}

			imgs.Add(new GuiCarousel.Item("Images/" + img + ".jpg", caption, credit));
		}

		if (table == mMissionsTable) {
			string briefKey = "brief" + Loc.Get.Lang.ToUpper();
			// Same English fallback as the preview detail.
			string brief = table.Json.StringForKey(item.UserInt, table.Json.HasKey(item.UserInt, briefKey) ? briefKey : "briefEN");
			// With no brief the recap is emptied and its bound and wrapping are turned off.
			mMissionDetailRecap.Text = (brief.Length > 0) ? Loc.L("lkRecap") + ": " + brief : String.Empty;
			mMissionDetailRecap.RenderBound = brief.Length > 0;
			mMissionDetailRecap._Wrap = brief.Length > 0;
			// The recap fades in while shifting from orange to the info sheet's text color.
			GameUtils.Get.InterpF(mMissionDetailRecap, "Alpha", 0, 1, 0.85f, 0.5f);
			GameUtils.Get.InterpRGB(mMissionDetailRecap, "Color", RGBColor.Orange, mMissionDetailInfoSheet.TextColor, 0.85f, 0.5f);

			_SetupDetailPage(mMissionDetailHeader, mMissionPreviewHeader, mMissionDetailText, mMissionPreviewDetail, mMissionDetailCarousel, mMissionDetailInfoSheet, null);
			mPageSwitcher.Switch("PageMissionsTable", "PageMissionDetail");

			return;
		} else if (table == mRocketsTable) {
			_SetupDetailPage(mRocketDetailHeader, mRocketPreviewHeader, mRocketDetailText, mRocketPreviewDetail, mRocketDetailCarousel, mRocketDetailInfoSheet1, mRocketDetailInfoSheet2);
			// The launches note shows only when the row has a non-empty launches value.
			Core.Get.GetElement<GuiText>("RocketDetailLaunchesNote").Visible = table.Json.StringForKey(item.UserInt, "launches").Length > 0;
			mPageSwitcher.Switch("PageRocketsTable", "PageRocketDetail");
		}
	}

	public void EMMUpdateClicked(BaseObject sender) {
		string text = Loc.L("lkUpdateDialog");

		// Yes opens the app page and quits; No only hides the dialog.
		GameUtils.Get.ShowYesNoDialog(Core.Get.GetElement<Page>("PageMainMenu"), text, (b) => { NetServices.Get.OpenURL("https://apps.example/universequest"); Core.Get.Quit(); }, (b) => { GameUtils.Get.HideYesNoDialog(Core.Get.GetElement<Page>("PageMainMenu")); });
	}

	public void EMMLangClicked(BaseObject sender) {
		// The language comes from the button name, e.g. BtnLangFR gives "fr".
		string lang = sender.Name.Replace("BtnLang", String.Empty).ToLower();

		// Picking the current language does nothing.
		if (!Loc.Get.Lang.Equals(lang)) {
			Loc.Get.SetLanguage(lang);

			// Startup reads this flag after the restart to skip logging a session.
			Core.Get.SetGlobal("softRestart", true);
			Core.Get.Restart();
		}
	}

	public void EMM3DProtoClicked(BaseObject sender) {
		FW3DScene scene3D = Core.Get.GetElement<FW3DScene>();
		scene3D.Active = !scene3D.Active;
	}

	/// <summary>
	/// Compared as a string with the server's eight-digit reply, so it has to stay eight digits.
	/// </summary>
	internal static readonly string	THIS_VERSION = "20210208";
	private static readonly string	VERSION_STRING = "0.1.6 [2021-02]";
	private static readonly string	TM_STRING = "Q016";
	/// <summary>
	/// Controls the telemetry prefix, the D tag in the version label, the update check and the 3D
	/// prototype button.
	/// </summary>
	private static readonly bool	DEV_VERSION = false;

	public static readonly bool		STANDALONE = false;	// To toggle at build time since it affects appdata folder but doesn't persist through recompiling universequest.dll!
}
