/// <summary>
/// Entry point that sets up the game and window caption, creates and initializes the core,
/// deserializes, then runs.
/// </summary>
class UniverseQuestPCMain
{
    static void Main()
    {
        // Инициализируем игру
        UniverseQuestGame.InitUniverseQuest();

        CorePC.FormCaption = "UniverseQuestPC (" + Core.kCoreVersion + ")";

        CorePC.Create();
        Core.Get.Init();

        Core.Get.Deserialize(true);

        CorePC.Get.Run();
    }
}
