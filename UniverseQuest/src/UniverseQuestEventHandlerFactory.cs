/*
 * Factory the framework calls to build the game's event handler.
 */
using System;


public class UniverseQuestEventHandlerFactory : EventHandlerFactory {
	public override EventHandler Create() {
		return new UniverseQuestEventHandler();
	}
}
