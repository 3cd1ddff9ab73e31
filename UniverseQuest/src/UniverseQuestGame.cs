
/// <summary>
/// Installs the handler factory, file mode and reflection registration, and sets a 960x540 canvas.
/// </summary>
public class UniverseQuestGame {
	public static void InitUniverseQuest() {
		EventHandlerFactory.Factory = new UniverseQuestEventHandlerFactory();
		FileIO.IsStandalone = UniverseQuestEventHandler.STANDALONE;

		Reflection.RegisterExternalAssembly(typeof(UniverseQuestGame));

		Core.CanvasSize = new Vector2F(960, 540);
	}
}
